/*
 * Converts between pipe-separated records, whose fields start with a two-letter code, and
 * fixed-width lines that begin with a two-digit code, a three-digit running number, a date and a
 * time. NachCil turns a pipe-separated record into such a line, and after a PS record it also
 * sends a PA command. vonCilNachFias reads a fixed-column record, returns a line, and sends a
 * pipe-separated command through the sendComand event via CheckIn, DataChange, CheckOut and the
 * wake-up and message methods. Befehlsliste decides which records are sent and which fields they
 * carry. Every numbered line draws on the shared LfNr counter.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace CilVonNach
{
    /// <summary>
    /// Umwandlung der Telefondaten in den verschiedenen CIL-Formaten.
    /// </summary>
    public class CilVonNach
    {
        /// <summary>
        /// Konstanten für den CIL-Typ
        /// </summary>
        public enum CilType
        {
            /// <summary>
            /// CIL1 = DCP2000 mit FSK und alter AMT OPERA-Version
            /// </summary>
            CIL1 = 0,
            /// <summary>
            /// CIL2 = FIAS mit FSK
            /// </summary>
            CIL2 = 1,
            /// <summary>
            /// CIL3 = DCP2000 die FSK-Daten kommen nach jedem Datensatz
            /// </summary>
            CIL3 = 2

        }


        /// <summary>
        /// Eventhandler für das Senden der Daten
        /// </summary>
        /// <param name="sender">Sender des Events</param>
        /// <param name="e">zu sendender String</param>
        public delegate void sendComandEventHandler(object sender, string e);
        /// <summary>
        /// Event, wenn ein String "gesendet" werden soll.
        /// </summary>
        public event sendComandEventHandler sendComand;


        /// <summary>
        /// angekommene Meldungen, Commands oder Meldungen über Fehler oder Erfolg
        /// mit Kurzform
        /// </summary>
        public enum MeldungsTye { STATUS, MELDUNG, AUFTRAG, EMPFANG }

        /// <summary>
        /// eventhandlerklasse für ausgelöste Meldung
        /// </summary>
        /// <param name="sender">aufrufendes Object</param>
        /// <param name="e">Meldung</param>
        public delegate void errorHandler(object sender, MeldungsTye Auftrag, string e);

        /// <summary>
        /// Event bei Meldungen
        /// </summary>
        public event errorHandler Meldung;

        /// <summary>
        /// Each use adds one and then takes the remainder of 999, so the value runs from 0 to 998.
        /// From 998 the next value is 999 % 999 = 0. Head prints the value before incrementing it;
        /// every other builder increments first and then prints.
        /// </summary>
        private int LfNr = 1;                               // laufende Nummer 
        /// <summary>
        /// Each command builder resets this before it starts appending, so it holds only the most
        /// recently built command text.
        /// </summary>
        private string sendstring = "";                     // letzer gesendeter String
        /// <summary>
        /// Read only in NachCil, where it picks the layout of the line returned for a PS record.
        /// </summary>
        private CilType myCilType;                          // welcher CIL wird verwendet
        /// <summary>
        /// Each entry begins with a two-letter record type and must be at least two characters
        /// long. From index 5 onward it is read as consecutive two-character field codes. PrPara
        /// and the RE and PS branches of NachCil use it to decide which records are sent and which
        /// fields are read or appended.
        /// </summary>
        private List<string> Befehlsliste;
        /// <summary>
        /// Initialisierung der Klasse
        /// </summary>
        /// <param name="inBefehlsliste">umgewandelte Datei mit den einzelnen Befehlen des Cils</param>
        /// <param name="typ">welcher CIL</param>
        public CilVonNach(ref List<string> inBefehlsliste, CilType typ)
        {
            myCilType = typ;
            // A List is a reference type, so the caller's own list object is stored here. Entries
            // the caller adds or changes later are seen by this class.
            Befehlsliste = inBefehlsliste;
        }

        /// <summary>
        /// Aufruf der Umwandlung eines empfangenen Datensatzes in das jeweils andere Format.
        /// </summary>
        /// <param name="indata">empfangener Datensatz</param>
        /// <param name="AuchEinheiten">sollen die Einheiten auch umgewanelt werden?</param>
        /// <param name="AuchKosten">sollen die AMT-Kosten auch berechnet werden?</param>
        /// <param name="KostenPerPulse">Kosten pro Einheit</param>
        /// <param name="TA_Geteilt"> die Betrge im Telefonsystem sid in 1/100 Ct da für fias</param>
        /// <returns></returns>
        public string NachCil(string indata, bool AuchEinheiten, bool AuchKosten, double KostenPerPulse, int TA_Geteilt)
        {
            // The last character of indata is dropped before splitting, so an empty input makes
            // Substring throw. Each remaining field begins with its two-letter code, and field 0
            // is the record type.
            string s = indata.Substring(0, indata.Length - 1);
            string[] zeilen = s.Split('|');

            // One timestamp is taken so the date and time columns of the same output line agree.
            DateTime now = DateTime.Now;
            string sDatum = "";
            string sZeit = "";
            string sTel = "";
            string sOrt = "";
            double TA = 0.0;
            int iMP = 0;
            int iDU = 0;
            string sPostingSeq = "";
            string sSalesOutlet = "";
            int i = 0;
            string rs;

            // Every branch returns. An unrecognised record type yields "ERROR 3" and leaves the
            // running number unchanged.
            switch (zeilen[0])
            {
                case "DR":
                    return "DR";
                case "WA":                                                  // Weckruf-Antwort
                    string sWeckStatus = "0";
                    // Only an AS value of exactly "NR" gives status 1. Any other value, including
                    // a missing AS, gives 0.
                    if (getParameter(zeilen, "AS") == "NR")
                        sWeckStatus = "1";
                    // The first four characters of TI are kept, so "071500" becomes "0715". A
                    // missing or shorter TI makes Substring throw, and that exception leaves
                    // NachCil.
                    sZeit = getParameter(zeilen, "TI").Substring(0, 4);
                    sTel = getParameter(zeilen, "RN");
                    // The running number is advanced before formatting, so the line carries the
                    // new value.
                    LfNr++;
                    LfNr %= 999;
                    // Code 41 is printed as two digits and the running number as three (7 becomes
                    // 007). Then come the date, the time and the room left-aligned in 4. A single
                    // space padded to 62 characters follows, then the four-digit time and the
                    // status digit.
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,62} {6,4} {7,1} ",
                        41, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), sTel, " ", sZeit, sWeckStatus);
                case "WR":                                                  // Weckruf setzen
                    sZeit = getParameter(zeilen, "TI").Substring(0, 4);
                    sTel = getParameter(zeilen, "RN");
                    LfNr++;
                    LfNr %= 999;
                    // Same layout as the 41 line, with code 40 and a fixed status of 0.
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,62} {6,4} {7,1} ",
                        40, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), sTel, " ", sZeit, 0);
                case "WC":                                                  // Weckruf löschen 

                    sZeit = getParameter(zeilen, "TI").Substring(0, 4);
                    sTel = getParameter(zeilen, "RN");
                    LfNr++;
                    LfNr %= 999;
                    // Same layout again with code 42, ending after the time column with no status
                    // digit.
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,62} {6,4} ",
                        42, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), sTel, " ", sZeit);
                case "RE":                                                  // Room Equipment

                    rs = "";
                    sDatum = now.ToString("yyMMdd");
                    sZeit = now.ToString("HHmm");

                    // Every RE entry is scanned, not only the first. RN and RS are read only if
                    // some RE entry lists them.
                    for (i = 0; i < Befehlsliste.Count; i++)
                    {
                        if (Befehlsliste[i].Substring(0, 2) == "RE")
                        {
                            for (int j = 5; j < Befehlsliste[i].Length; j += 2)
                            {
                                switch (Befehlsliste[i].Substring(j, 2))
                                {


                                    case "RN":
                                        try
                                        {
                                            sTel = getParameter(zeilen, "RN");
                                        }
                                        catch
                                        {
                                            sTel = "";
                                        }
                                        break;

                                    case "ML":
                                        break;

                                    case "RS":

                                        // RS decides the outcome. If no RE entry lists RS, or the
                                        // record carries no RS value, rs stays empty and the
                                        // branch returns "ERROR" without advancing the running
                                        // number.
                                        rs = getParameter(zeilen, "RS");

                                        break;

                                    case "VM":
                                        break;
                                    case "CT":
                                        break;
                                    case "PP":
                                        break;
                                    default:
                                        break;
                                }
                            }

                        }

                    }
                    string ff;

                    // In the code 50 line, a single space padded to 57 characters separates the
                    // room from the status, which is left-aligned in four characters.
                    ff = "{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,57} {6,-4} ";
                    if (rs != "")
                    {
                        LfNr++;
                        LfNr %= 999;
                        return string.Format(ff,
                            50, LfNr, sDatum, sZeit, sTel, " ", rs);

                    }
                    return "ERROR";

                                    
                case "PS":
                    // Only the first PS entry is used, because every path inside the if returns.
                    // Without any PS entry the result is "ERROR 2".
                    for(i = 0; i < Befehlsliste.Count; i++)
                    {
                        if (Befehlsliste[i].Substring(0, 2) == "PS")
                        {
                            // Only the fields listed in the PS entry are read. Unlisted ones keep
                            // their starting values: 0 for TA, iMP and iDU, and an empty place
                            // name and date.
                            for (int j = 5; j < Befehlsliste[i].Length; j += 2)
                            {
                                switch (Befehlsliste[i].Substring(j, 2))
                                {

                                    case "DA":
                                        try
                                        {
                                            sDatum = getParameter(zeilen, "DA");
                                        }
                                        catch
                                        {
                                            sDatum = now.ToString("yyMMdd");
                                        }
                                        break;

                                    case "TI":
                                        try
                                        {
                                            // A missing TI arrives as an empty string, on which
                                            // Substring throws, so the current time is used
                                            // instead.
                                            sZeit = getParameter(zeilen, "TI").Substring(0, 4);
                                        }
                                        catch
                                        {
                                            sZeit = now.ToString("HHmm");
                                        }
                                        break;

                                    case "RN":
                                        try
                                        {
                                            sTel = getParameter(zeilen, "RN");
                                        }
                                        catch
                                        {
                                            sTel = "";
                                        }
                                        break;

                                    case "TA":
                                        try
                                        {
                                            // TA is divided by TA_Geteilt to change units; for
                                            // example, TA 12345 with TA_Geteilt 100 gives 123.45.
                                            // A non-numeric or empty TA throws inside Convert and
                                            // leaves TA at 0.
                                            TA = System.Convert.ToDouble(getParameter(zeilen, "TA")) / TA_Geteilt;
                                        }
                                        catch
                                        {
                                            TA = 0;
                                        }
                                        break;

                                    case "DD":
                                        try
                                        {
                                            sOrt = getParameter(zeilen, "DD");
                                        }
                                        catch
                                        {
                                            sOrt = "";
                                        }
                                        break;

                                    case "DU":
                                        try
                                        {
                                            // A missing or non-numeric DU throws inside Convert,
                                            // so the duration falls back to 1, not 0.
                                            iDU = System.Convert.ToInt32(getParameter(zeilen, "DU"));
                                        }
                                        catch
                                        {
                                            iDU = 1;
                                        }
                                        break;
                                    case "MA":      // MSN aus DCP2000, sonst nicht vorhanden
                                        break;

                                    case "M#":      // MSN aus DCP2000, sonst nicht vorhanden
                                        break;

                                    case "MP":      // es sol die Zahl der Pulse genommen werden.
                                        try
                                        {
                                            // A missing MP leaves iMP at 0, which later lets the
                                            // pulse count be derived from TA.
                                            iMP = System.Convert.ToInt32(getParameter(zeilen, "MP"));
                                        }
                                        catch
                                        {
                                            iMP = 0;
                                        }
                                        break;

                                    case "PT":
                                        break;

                                    case "P#":
                                        try
                                        {
                                            sPostingSeq = getParameter(zeilen, "P#");
                                        }
                                        catch
                                        {
                                            sPostingSeq = "0";
                                        }
                                        break;
                                    case "SO":
                                        try
                                        {
                                            sSalesOutlet = getParameter(zeilen, "SO");
                                        }
                                        catch
                                        {
                                            sSalesOutlet = "0";
                                        }
                                        break;
                                    default:
                                        // Each code without its own case raises one Meldung, if
                                        // subscribed, and parsing continues with the next code.
                                        if (Meldung != null)
                                        {
                                            Meldung(this, MeldungsTye.MELDUNG, "falscher Parameter in PS");
                                        }


                                        break;
                                }     // case 

                            }       // for j += 2
                            // Wurde die Anzahl der Einheiten übergeben, so werden sie verwendet,
                            // andernfalls müssen sie berechnet werden.
                            if ((int)Math.Round(TA * 10000) % 100 > 0)
                                TA = TA + 0.005;
                            TA = Math.Round(TA, 2);

                            // When the record brings pulses and costs are wanted, the rounded
                            // amount is replaced by pulses times the price per pulse, for example
                            // 13 × 0.20 = 2.60.
                            if (iMP > 0 && AuchKosten)       // es wird über PulseCost gerechnet
                            {
                                TA = iMP * KostenPerPulse;
                            }
                            else

                            {
                                // This branch also runs when iMP came from the record but
                                // AuchKosten is false. Then, with AuchEinheiten set and TA above
                                // 0, the pulse count is recomputed from TA and replaces the
                                // record's MP.
                                if (TA > 0.0)
                                {
                                    if (AuchEinheiten)
                                    {
                                        int rest;

                                        // This works in whole cents and rounds the pulse count up
                                        // on any remainder. For example, TA 2.51 with 0.20 per
                                        // pulse gives 251 / 20 = 12 with rest 11, so 13 pulses. A
                                        // KostenPerPulse of 0.005 or less rounds to a divisor of 0
                                        // and throws DivideByZeroException.
                                        rest = ((int)Math.Round(TA * 100) % (int)Math.Round(KostenPerPulse * 100));
                                        iMP = ((int)Math.Round(TA * 100) / (int)Math.Round(KostenPerPulse * 100));
                                        if (rest > 0)
                                            iMP++;
                                    }
                                }
                            }
                            // Each layout advances the running number and sends the PA command
                            // through PaAnTelAnl before formatting the line it returns.
                            switch (myCilType)
                            {
                                case CilType.CIL1:                  // DCP_2000
                                    if (sOrt.Length > 20)
                                        sOrt = sOrt.Substring(0, 20);   // auf 20 Zeichen begrenzen
                                    // The CIL1 line prints the duration as five digits (42 becomes
                                    // 00042) and the pulses as four (13 becomes 0013). The place
                                    // is right-aligned in 20, followed by a literal a and a single
                                    // space padded to 26 characters. No amount is printed.
                                    s = "{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,5:00000} {6,4:0000} {7,20} a {8,26: } ";
                                    LfNr++;
                                    LfNr %= 999;
                                    PaAnTelAnl(sTel, sPostingSeq, sSalesOutlet);
                                    return string.Format(s,
                                        0, LfNr, sDatum, sZeit, sTel, iDU, iMP, sOrt, " ");

                                case CilType.CIL2:                  // FIAS_2
                                    if (sOrt.Length > 20)
                                        sOrt = sOrt.Substring(0, 20);   // auf 20 Zeichen begrenzen
                                    // The CIL2 line is like CIL1 but left-aligns the place. It
                                    // adds the amount as 11 characters with two decimals, so 2.6
                                    // becomes "       2.60". It then repeats the place before
                                    // ending with a carriage return, a space and a line feed.
                                    s = "{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,5:00000} {6,4:0000} 0    {7,-20} a                      0000 a {8,11:#######0.00} E 701  0    {9,-20} \r \n";
                                    LfNr++;
                                    LfNr %= 999;
                                    PaAnTelAnl(sTel, sPostingSeq, sSalesOutlet);
                                    return string.Format(s,
                                                 0, LfNr, sDatum, sZeit, sTel, iDU, iMP, sOrt, TA, sOrt);

                                case CilType.CIL3:                  // DCP2000 Transmission aller Daten
                                    // CIL3 allows 24 characters for the place instead of 20.
                                    if (sOrt.Length > 24)
                                        sOrt = sOrt.Substring(0, 24);   // auf 24 Zeichen begrenzen
                                    // The CIL3 line places a 27-character blank gap before the
                                    // amount and 52 spaces of padding before the closing carriage
                                    // return and line feed.
                                    s = "{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,5:00000} {6,4:0000} 0    {7,-24} a {8,27: } {9,11:#######0.00} E 701 {10,52: }\r\n";
                                    LfNr++;
                                    LfNr %= 999;
                                    PaAnTelAnl(sTel, sPostingSeq, sSalesOutlet);
                                    s = string.Format(s,
                                       0, LfNr, sDatum, sZeit, sTel, iDU, iMP, sOrt, " ", TA, " ");
                                    return s;
                                default:
                                    return "ERROR 1";
                            } //switch type

                        } // if PS

                    } // for (gesammtliste)
                    return "ERROR 2";

                default:
                    return "ERROR 3";

            } // case

        }
        /// <summary>
        /// Builds the PA command and sends it only if Befehlsliste has a PA entry; otherwise it
        /// sends nothing and returns false. Fields are appended in a fixed order, each only if
        /// listed, and the command ends with a bar. For example, an entry listing RN and P# with
        /// room 101 and sequence 5 gives "PA|RN101|P#5|".
        /// </summary>
        private bool PaAnTelAnl(string inRoomNummer, string inPostingSequence, string inSalesOutlet)
        {
            sendstring = "";

            // PA-Posting Accouting Ansage
            if (PrPara("PA", null))
            {
                sendstring = "PA";
                if (PrPara("PA", "DA"))
                    sendstring = sendstring + "|DA" + DateTime.Now.ToString("yyMMdd");
                if (PrPara("PA", "TI"))
                    sendstring = sendstring + "|TI" + DateTime.Now.ToString("HHmmss");
                if (PrPara("PA", "RN"))
                    sendstring = sendstring + "|RN" + inRoomNummer;
                // AS and CT are sent with fixed content rather than with values from the caller.
                if (PrPara("PA", "AS"))
                    sendstring = sendstring + "|ASOK";
                if (PrPara("PA", "P#"))
                    sendstring = sendstring + "|P#" + inPostingSequence;
                if (PrPara("PA", "CT"))
                    sendstring = sendstring + "|CT";
                if (PrPara("PA", "SO"))
                    sendstring = sendstring + "|SO" + inSalesOutlet;

                sendstring = sendstring + "|";
                sendCommand(sendstring);

                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Wandelt einen Datensatz des Hotelsystems um und sendet die zugehörigen Kommandos
        /// </summary>
        /// <param name="vomHotel">Datensatz</param>
        /// <returns></returns>
        public string vonCilNachFias(string vomHotel)
        {
            // The input is a fixed-column record: the record code sits in columns 0–1 and the room
            // number in columns 19–22. The code picks which command is sent and which line is
            // returned. Any exception makes the method return an empty string, for example from a
            // short record, a non-numeric room, an unreadable date or a room above 9999 that a
            // send method rejects.
            string s1, NameGast, inDatum, outDatum, s;
            int Nummer, Sprache, iDU;
            string s2;
            string sWeckzeit;
            if (vomHotel.Length > 0)
            {
                s = vomHotel;
                inDatum = ""; outDatum = ""; Sprache = 0; iDU = 0;
                try
                {
                    s1 = s.Substring(19, 4).Trim();
                    // Convert.ToInt16 limits the room to the Int16 range. The send methods further
                    // reject values above 9999 with an ArgumentException, which the outer catch
                    // turns into an empty result.
                    Nummer = System.Convert.ToInt16(s1);
                    switch (s.Substring(0, 2))
                    {
                        // Code 60 only gathers fields and then leaves the switch. The code below
                        // the switch then builds a code 20 line and sends a check-out for the
                        // room.
                        case "60":
                            // The name occupies columns 24–58 and is trimmed. Arrival and
                            // departure dates are six characters each, at columns 60 and 67.
                            NameGast = s.Substring(24, 35).Trim();
                            Umlaute(ref NameGast);      // Umlaute umwandeln
                            inDatum = s.Substring(60, 6);
                            outDatum = s.Substring(67, 6);
                            try
                            {
                                // The three digits at 74–76 are the language number. A
                                // non-numeric field becomes 0, which maps to "EA".
                                Sprache = System.Convert.ToInt32(s.Substring(74, 3));
                            }
                            catch
                            {
                                Sprache = 0;
                            }
                            break;

                        // Code 61 builds a code 10 line and sends a check-in.
                        case "61":
                            NameGast = s.Substring(24, 35).Trim();
                            Umlaute(ref NameGast);
                            inDatum = s.Substring(60, 6);
                            outDatum = s.Substring(67, 6);
                            try
                            {
                                Sprache = System.Convert.ToInt32(s.Substring(74, 3));
                            }
                            catch
                            {
                                Sprache = 0;
                            }

                            try
                            {
                                // Column 78 holds a one-digit value; a non-digit gives 0.
                                iDU = Convert.ToInt32(s.Substring(78, 1));
                            }
                            catch
                            {
                                iDU = 0;
                            }

                            try
                            {
                                Convert.ToInt32(s.Substring(80, 1));    // NPT kann noch ermittelt werden
                            }
                            catch
                            {
                            }
                            // An empty name is replaced, so the name column of the line and the GN
                            // field are never blank.
                            if (NameGast == "")
                            {
                                NameGast = "Zimmer";
                            }
                            // The name goes into a 35-character field. The language number is
                            // reduced to 3 digits and the one-digit field to 1 digit by Rest, which
                            // is a remainder. For example, 1234 % 1000 gives 234.
                            s1 = NameGast.PadRight(35, ' ') + " " + inDatum + " " + outDatum + " {0,3:000} {1,1:0} ";
                            s2 = string.Format(s1, Rest(1000, Sprache), Rest(10, iDU));
                            // Head returns exactly 24 characters for rooms 0 to 9999
                            // (2+1+3+1+11+1+4+1, separators included), so PadRight(24) adds
                            // nothing in that range.
                            s1 = Head(10, Nummer).PadRight(24) + s2;
                            // The dot at position 4 is inserted first so the second insert
                            // position is not shifted: "240315" becomes "2403.15", then
                            // "24.03.15". Convert.ToDateTime then parses it by the current
                            // culture.
                            inDatum = inDatum.Insert(4, "."); inDatum = inDatum.Insert(2, ".");
                            outDatum = outDatum.Insert(4, "."); outDatum = outDatum.Insert(2, ".");

                            // The value returned is s1, built above. CheckIn advances the running
                            // number once more after Head did, so a 61 record leaves the counter
                            // two higher.
                            CheckIn(Nummer, 0, false, System.Convert.ToDateTime(inDatum), System.Convert.ToDateTime(outDatum), NameGast, Sprache, 0);
                            return s1;

                        case "62":                   // DRKZ:Guestdata change
                            NameGast = s.Substring(24, 35).Trim();
                            Umlaute(ref NameGast);
                            inDatum = s.Substring(60, 6);
                            outDatum = s.Substring(67, 6);
                            try
                            {
                                Sprache = System.Convert.ToInt32(s.Substring(74, 3));
                            }
                            catch
                            {
                                Sprache = 0;
                            }

                            try
                            {
                                iDU = Convert.ToInt32(s.Substring(78, 1));
                            }
                            catch
                            {
                                iDU = 0;
                            }

                            try
                            {
                                Convert.ToInt32(s.Substring(80, 1));    // NPT kann noch ermittelt werden
                            }
                            catch
                            {
                            }

                            if (NameGast.Trim() == "")
                            {
                                NameGast = "Zimmer";
                            }
                            // The change line is the code 30 header followed by the name padded to
                            // 56 characters. Dates and language are not printed, but they are
                            // still parsed and passed to DataChange.
                            s1 = Head(30, Nummer).PadRight(24, ' ') + NameGast.PadRight(56, ' ');
                            inDatum = inDatum.Insert(4, "."); inDatum = inDatum.Insert(2, ".");
                            outDatum = outDatum.Insert(4, "."); outDatum = outDatum.Insert(2, ".");

                            // An unparsable date or a room above 9999 throws here or in
                            // DataChange, and either case ends in the outer catch.
                            DataChange(Nummer, 0, false, System.Convert.ToDateTime(inDatum), System.Convert.ToDateTime(outDatum), NameGast, Sprache, 0);
                            return s1;

                        // Codes 63 and 64 return only the 24-character header, with code 31 or 32,
                        // after setting or clearing the message indicator through SetMessage or
                        // LoescheMessage.
                        case "63":
                            s2 = Head(31, Nummer).PadRight(24, ' ');
                            SetMessage(Nummer);
                            return s2;

                        case "64":
                            s2 = Head(32, Nummer).PadRight(24, ' ');
                            LoescheMessage(Nummer);
                            return s2;

                        case "65":
                            // The wake-up time is four characters at column 87, so the record must
                            // reach column 90. The header is padded to 87 so the time sits at the
                            // same column in the returned line.
                            sWeckzeit = s.Substring(87, 4);
                            s2 = Head(40, Nummer).PadRight(87, ' ') + sWeckzeit + " 1 ";
                            // "0715" becomes "07:15". Convert.ToDateTime reads a time-only text as
                            // that time on today's date, and SetWeckruf takes DA and TI from it.
                            sWeckzeit = sWeckzeit.Insert(2, ":");
                            SetWeckruf(Nummer, System.Convert.ToDateTime(sWeckzeit));
                            return s2;

                        case "66":
                            // A cancellation writes 0000 in the wake-up time column.
                            s2 = Head(42, Nummer).PadRight(87, ' ') + "0000 ";
                            LoescheWeckruf(Nummer);
                            return s2;

                        // Codes 67 to 70, 72 and any other code return an empty string and send
                        // nothing.
                        case "67":
                            return "";

                        case "68":
                            return "";

                        case "69":
                            return "";

                        case "70":
                            return "";

                        case "71":
                            // Code 71 returns the code 51 header padded to 96 characters, followed
                            // by the digit 1. Nothing is sent.
                            return Head(51, Nummer).PadRight(96, ' ') + "1 ";
                        case "72":
                            return "";

                        default:
                            return "";
                    } // case

                    // Reached only from code 60, because every other case returns. Column 78 gives
                    // the one-digit field for the line.
                    try
                    {
                        iDU = Convert.ToInt32(s.Substring(78, 1));
                    }
                    catch
                    {
                        iDU = 0;
                    }

                    try
                    {
                        Convert.ToInt32(s.Substring(80, 1));    // NPT kann noch ermittelt werden
                    }
                    catch
                    {
                    }
                    // The name and both dates come from the 60 case. The dates are printed as
                    // read, without dots.
                    s1 = NameGast.PadRight(35, ' ') + " " + inDatum + " " + outDatum + " {0,3:000} {1,1:0} ";
                    // Here, as for check-in, the language number is reduced to 3 digits with % 1000.
                    s2 = string.Format(s1, Rest(1000, Sprache), Rest(10, iDU));
                    s1 = Head(20, Nummer).PadRight(24) + s2;
                    inDatum = inDatum.Insert(4, "."); inDatum = inDatum.Insert(2, ".");
                    outDatum = outDatum.Insert(4, "."); outDatum = outDatum.Insert(2, ".");
                    // The value returned is s1, the code 20 line built here, rather than the line
                    // CheckOut produces.
                    CheckOut(Nummer);
                    return s1;
                }
                catch
                {
                    // Any failure while reading or sending yields an empty string, the same result
                    // as codes that need no answer.
                    return "";
                }
            }

            else
            {
                return "";
            }

        }

        /// <summary>
        /// Erzeugt den Headerfür die auszugebende Zeile im Fias-Format
        /// 
        /// </summary>
        /// <param name="Auftrag">Auftragscode</param>
        /// <param name="Nst">Nebenstelle</param>
        /// <returns></returns>
        public string Head(int Auftrag, int Nst)
        {
            // One timestamp supplies both date and time. The format yyMMdd HHmm fills 11
            // characters, for example "240315 0715".
            DateTime dt = DateTime.Now;
            string s1, s2;
            // The running number is printed before it is incremented. Both it and the extension
            // pass through Rest, so an extension of 12345 prints as 2345.
            s1 = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ";
            s2 = string.Format(s1, Auftrag, Rest(1000, LfNr), dt, Rest(10000, Nst));
            LfNr++;
            LfNr %= 999;
            return s2;
        }
        /// <summary>
        /// liefert den Rest der Division.
        /// </summary>
        /// <param name="maxwert">Divisor</param>
        /// <param name="wert">Dividend</param>
        /// <returns></returns>
        private int Rest(int maxwert, int wert)
        {
            // This keeps a value within a fixed digit count, for example 1234 with maxwert 1000
            // gives 234.
            return wert % maxwert;
        }
        /// <summary>
        /// wandel Zeichen mit ASCII größer als 127 in 7 bit Repesentation um.
        /// </summary>
        /// <param name="inString">zu bearbeitender String</param>
        private void Umlaute(ref string inString)
        {
            int i = 0;
            // The output is built byte by byte at the same index as the input character, so m
            // always equals n.
            Byte[] b = new Byte[512];
            bool veraendert = false;
            int outlength = inString.Length;
            int n = 0;
            int m = 0;
            // Every character is converted; the result has the same length as the input.
            while (n < inString.Length)
            {
                // Each character's UTF-16 code is compared with fixed codes. Codes up to 127 are
                // copied unchanged as bytes.
                i = inString[n];
                if (i > 127)
                {
                    veraendert = true;
                    // Each branch accepts two codes for one plain letter. Any other code above 127
                    // becomes byte 0x3F.
                    if (i == 8221 || i == 246) //o
                        b[m] = 0x6F;
                    else if (i == 8482 || i == 214) //O
                        b[m] = 0x4F;
                    else if (i == 129 || i == 252) //u
                        b[m] = 0x75;
                    else if (i == 353 || i == 220) //U
                        b[m] = 0x55;
                    else if (i == 8222 || i == 228) //a
                        b[m] = 0x61;
                    else if (i == 381 || i == 196) //A
                        b[m] = 0x41;
                    else
                        b[m] = 0x3F;
                }
                else
                    b[m] = (byte)i;
                n++;
                m++;

            }
            // If no character exceeded 127 the string is left unchanged. Otherwise every byte
            // written is below 128, so the decoded text has one character per input character.
            if (veraendert)
            {
                // The buffer holds 512 bytes, so a name longer than 512 characters overflows the
                // index.
                inString = Encoding.Default.GetString(b, 0, outlength);
            }
        }
        /// <summary>
        /// pharse Strins im Fias-Format
        /// </summary>
        /// <param name="zeilen">Datensatz in einer Liste</param>
        /// <param name="welche">gesucher Parameter</param>
        /// <returns></returns>
        public string getParameter(string[] zeilen, string welche)
        {
            try
            {
                // Fields are scanned in order, and the rest of the first field whose first two
                // characters equal welche exactly is returned; welche "RN" with field "RN101"
                // gives "101". Field 0, the record type, can match too.
                for (int i = 0; i < zeilen.Length; i++)
                {
                    if (zeilen[i].Length >= 2 && zeilen[i].Substring(0, 2) == welche)
                    {
                        return zeilen[i].Substring(2);
                    }
                }
                // A missing field yields "". Fields shorter than two characters are skipped.
                return "";
            }
            catch
            {
                // An exception, such as from a null array or a null field, also yields an empty
                // string.
                return "";
            }
        }
        /// <summary>
        /// prüft ob ein bestimmter Parrameter benötigt wird.
        /// </summary>
        /// <param name="Rec"></param>
        /// <param name="Para"></param>
        /// <returns></returns>
        private bool PrPara(string Rec, string Para)
        {
            // With Para null, any entry whose first two characters equal Rec makes the result
            // true. Otherwise the codes of every such entry are read in pairs from index 5. An
            // entry with "RNGN" from index 5 matches RN at 5 and GN at 7, but not "NG" across the
            // pair boundary.
            for (int i = 0; i < Befehlsliste.Count; i++)
            {
                if (Befehlsliste[i].Substring(0, 2) == Rec)
                {
                    if (Para == null)
                        return true;
                    for(int j = 5; j < Befehlsliste[i].Length; j+=2)
                    {
                        if (Befehlsliste[i].Substring(j, 2) == Para)
                            return true;
                    }
                }
            }
                return false;
        }
        /// <summary>
        /// Versendet Check In an den Cil-Adapter
        /// </summary>
        /// <param name="RoomNr">Zimmer Nummer</param>
        /// <param name="ResNr">Reservierung Nummer</param>
        /// <param name="Shareflag"></param>
        /// <param name="inDate">Anreisedatum</param>
        /// <param name="outDate">Abreisedatum</param>
        /// <param name="Name">Gast Name</param>
        /// <param name="Sprache">Gast Sprache (Erkennungsnumemr im OPERA)</param>
        /// <param name="ClassOffService"></param>
        public string CheckIn(int RoomNr, int ResNr, bool Shareflag, DateTime inDate, DateTime outDate, string Name,
                              int Sprache, int ClassOffService)
        {
            // Rooms above 9999 are rejected before anything is built or sent. Lower numbers,
            // including negative ones, pass.
            if (RoomNr > 9999)
            {
                throw new System.ArgumentException(" Zimmernummer > 9999");
            }
            string sprachtxt = "EA";
            // The language number becomes the two-letter GL code. 4, 5, 6 and 11 have their own
            // codes; every other number, including 0 from an unreadable field, maps to EA. The
            // returned line keeps the number itself, so 6 prints as 006.
            switch (Sprache)
            {
                case 5:
                    sprachtxt = "FR";
                    break;
                case 6:
                    sprachtxt = "GE";
                    break;
                case 4:
                    sprachtxt = "IT";
                    break;
                case 11:
                    sprachtxt = "SP";
                    break;
                default:
                    sprachtxt = "EA";
                    break;
            }



            DateTime now = DateTime.Now;
            sendstring = "";
            // Without a GI entry nothing is sent, Meldung is raised if subscribed, and an error
            // text is returned without advancing the running number.
            if (PrPara("GI", null))                             // es wird ein GI data benötigt
            {
                // Fields are appended in a fixed order, each only if the GI entry lists it, and
                // several carry fixed values rather than parameters. An entry listing RN, GN and
                // GA gives "GI|RN101|GNZimmer|GA240315|".
                sendstring = "GI";
                if (PrPara("GI", "DA"))                         // Nachgefragtes Datum wird mitgesendet
                    sendstring = sendstring + "|DA" + now.ToString("yyMMdd");
                if (PrPara("GI", "TI"))                         // Nachgefragte Zeit wird mitgesendet
                    sendstring = sendstring + "|TI" + now.ToString("HHmmss");
                if (PrPara("GI", "RN"))
                    sendstring = sendstring + "|RN" + RoomNr.ToString();
                if (PrPara("GI", "GN"))
                    sendstring = sendstring + "|GN" + Name;
                if (PrPara("GI", "CS"))
                    sendstring = sendstring + "|CS3";            // reserviert 
                if (PrPara("GI", "GS"))
                    sendstring = sendstring + "|GSN"; // Guest Status 401=FUll
                if (PrPara("GI", "GA"))
                    sendstring = sendstring + "|GA" + inDate.ToString("yyMMdd");
                if (PrPara("GI", "GD"))
                    sendstring = sendstring + "|GD" + outDate.ToString("yyMMdd");
                if (PrPara("GI", "GL"))
                    sendstring = sendstring + "|GL" + sprachtxt;
                if (PrPara("GI", "GF"))
                    sendstring = sendstring + "|GF";
                if (PrPara("GI", "GT"))
                    sendstring = sendstring + "|GT";
                if (PrPara("GI", "G#"))
                    sendstring = sendstring + "|G#1";            // Personen im Zimmer
                if (PrPara("GI", "GV"))
                    sendstring = sendstring + "|GV0";
                if (PrPara("GI", "GG"))
                    sendstring = sendstring + "|GG0";
                if (PrPara("GI", "NP"))
                    sendstring = sendstring + "|NPN";           // Close user
                if (PrPara("GI", "TV"))
                    sendstring = sendstring + "|TV";
                if (PrPara("GI", "VR"))
                    sendstring = sendstring + "|VR";            // Voicemail 
                if (PrPara("GI", "A0"))
                    sendstring = sendstring + "|A0";
                if (PrPara("GI", "A1"))
                    sendstring = sendstring + "|A1";

                sendstring = sendstring + "|";

                // sendCommand raises sendComand and returns after the handler finishes. The
                // running number advances only after that.
                if (sendCommand(sendstring))
                {
                    LfNr++;
                    LfNr %= 999;
                    // The code 10 line holds the room left-aligned in 4 and the name left-aligned
                    // in 35. Both dates follow as yyMMdd, then the language number as three digits
                    // and a literal 0.
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,-35} {6,6} {7,6} {8,3:000} 0 ",
                        10, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), RoomNr, Name, inDate.ToString("yyMMdd"),
                        outDate.ToString("yyMMdd"), Sprache);
                }
                else
                {

                    return "ERROR beim senden CheckIn";
                }
            }
            else
            {
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, "GI dieser Recordtype wird nicht unterstüzt.");
                }
                return "ERROR beim senden CheckIn";
            }


        }
        /// <summary>
        /// sendet einen Data Change
        /// </summary>
        /// <param name="RoomNr"></param>
        /// <param name="ResNr"></param>
        /// <param name="Shareflag"></param>
        /// <param name="inDate"></param>
        /// <param name="outDate"></param>
        /// <param name="Name"></param>
        /// <param name="Sprache"></param>
        /// <param name="ClassOffService"></param>
        public string DataChange(int RoomNr, int ResNr, bool Shareflag, DateTime inDate, DateTime outDate, string Name,
                             int Sprache, int ClassOffService)
        {

            if (RoomNr > 9999)
            {
                throw new System.ArgumentException(" Zimmernummer > 9999");
            }
            string sprachtxt = "EA";
            switch (Sprache)
            {
                case 5:
                    sprachtxt = "FR";
                    break;
                case 6:
                    sprachtxt = "GE";
                    break;
                case 4:
                    sprachtxt = "IT";
                    break;
                case 11:
                    sprachtxt = "SP";
                    break;
                default:
                    sprachtxt = "EA";
                    break;
            }



            DateTime now = DateTime.Now;
            sendstring = "";
            // Works like CheckIn but is keyed by the GC entry, and the returned line carries code
            // 30.
            if (PrPara("GC", null))                             // es wird ein GC-Data benötigt
            {
                sendstring = "GC";
                if (PrPara("GC", "DA"))                         // Nachgefragtes Datum wird mitgesendet
                    sendstring = sendstring + "|DA" + now.ToString("yyMMdd");
                if (PrPara("GC", "TI"))                         // Nachgefragte Zeit wird mitgesendet
                    sendstring = sendstring + "|TI" + now.ToString("HHmmss");
                if (PrPara("GC", "RN"))
                    sendstring = sendstring + "|RN" + RoomNr.ToString();
                if (PrPara("GC", "GN"))
                    sendstring = sendstring + "|GN" + Name;
                if (PrPara("GC", "CS"))
                    sendstring = sendstring + "|CS3";            // reserviert 
                if (PrPara("GC", "GS"))
                    sendstring = sendstring + "|GSN"; // Guest Status 401=FUll
                if (PrPara("GC", "GA"))
                    sendstring = sendstring + "|GA" + inDate.ToString("yyMMdd");
                if (PrPara("GC", "GD"))
                    sendstring = sendstring + "|GD" + outDate.ToString("yyMMdd");
                if (PrPara("GC", "GL"))
                    sendstring = sendstring + "|GL" + sprachtxt;
                if (PrPara("GC", "GF"))
                    sendstring = sendstring + "|GF";
                if (PrPara("GC", "GT"))
                    sendstring = sendstring + "|GT";
                if (PrPara("GC", "G#"))
                    sendstring = sendstring + "|G#1";            // Personen im Zimmer
                if (PrPara("GC", "GV"))
                    sendstring = sendstring + "|GV0";
                if (PrPara("GC", "GG"))
                    sendstring = sendstring + "|GG0";
                if (PrPara("GC", "NP"))
                    sendstring = sendstring + "|NPN";           // Close user
                if (PrPara("GC", "TV"))
                    sendstring = sendstring + "|TV";
                if (PrPara("GC", "VR"))
                    sendstring = sendstring + "|VR";            // Voicemail 
                if (PrPara("GC", "A0"))
                    sendstring = sendstring + "|A0";
                if (PrPara("GC", "A1"))
                    sendstring = sendstring + "|A1";

                sendstring = sendstring + "|";

                if (sendCommand(sendstring))
                {
                    LfNr++;
                    LfNr %= 999;
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,-35} {6,6} {7,6} {8,3:000} 0 ",
                        30, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), RoomNr, Name, inDate.ToString("yyMMdd"),
                        outDate.ToString("yyMMdd"), Sprache);
                }
                else
                {

                    return "ERROR beim senden Update Guest data";
                }
            }
            else
            {
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, "GC dieser Recordtype wird nicht unterstüzt.");
                }
                return "ERROR beim Update Guest data";
            }
        }
        /// <summary>
        /// sendet ein checkout - Kommando
        /// </summary>
        /// <param name="RoomNr">Zimembernummer</param>
        public string CheckOut(int RoomNr)
        {
            if (RoomNr > 9999)
            {
                throw new System.ArgumentException(" Zimmernummer > 9999");
            }
            DateTime now = DateTime.Now;
            sendstring = "";
            // The GO command carries at most the date, the time and the room.
            if (PrPara("GO", null))                             // es wird ein GO-Data benötigt
            {
                sendstring = "GO";
                if (PrPara("GO", "DA"))                         // Nachgefragtes Datum wird mitgesendet
                    sendstring = sendstring + "|DA" + now.ToString("yyMMdd");
                if (PrPara("GO", "TI"))                         // Nachgefragte Zeit wird mitgesendet
                    sendstring = sendstring + "|TI" + now.ToString("HHmmss");
                if (PrPara("GO", "RN"))
                    sendstring = sendstring + "|RN" + RoomNr.ToString();

                sendstring = sendstring + "|";

                if (sendCommand(sendstring))
                {
                    LfNr++;
                    LfNr %= 999;
                    // The code 20 line uses the name Zimmer, today's date in both date columns and
                    // 000 for the language.
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,-35} {6,6} {7,6} 000 0 ",
                        20, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), RoomNr, "Zimmer",
                        now.ToString("yyMMdd"), now.ToString("yyMMdd"));
                }
                else
                {

                    return "ERROR beim senden CheckOut";
                }
            }
            else
            {
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, "GO dieser Recordtype wird nicht unterstüzt.");
                }
                return "ERROR beim Check Out";
            }


        }
        /// <summary>
        /// Übergibt einen Weckauftrag in den Adapter
        /// </summary>
        /// <param name="RoomNr"></param>
        /// <param name="Zeit"></param>
        public string SetWeckruf(int RoomNr, DateTime Zeit)
        {
            if (RoomNr > 9999)
            {
                throw new System.ArgumentException(" Zimmernummer > 9999");
            }
            DateTime now = DateTime.Now;
            sendstring = "";
            if (PrPara("WR", null))                             // es wird ein WR-Data benötigt
            {
                sendstring = "WR";
                // Unlike the other commands, DA and TI here come from the wake-up time Zeit rather
                // than from the current time.
                if (PrPara("WR", "DA"))                         // Nachgefragtes Datum wird mitgesendet
                    sendstring = sendstring + "|DA" + Zeit.ToString("yyMMdd");
                if (PrPara("WR", "TI"))                         // Nachgefragte Zeit wird mitgesendet
                    sendstring = sendstring + "|TI" + Zeit.ToString("HHmmss");
                if (PrPara("WR", "RN"))
                    sendstring = sendstring + "|RN" + RoomNr.ToString();

                sendstring = sendstring + "|";

                if (sendCommand(sendstring))
                {
                    LfNr++;
                    LfNr %= 999;
                    // The code 40 line shows the wake-up time as HHmm in four characters and a
                    // trailing 1.
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,4} 1 ",
                        40, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), RoomNr, Zeit.ToString("HHmm"));
                }
                else
                {

                    return "ERROR beim senden SetWeckruf";
                }
            }
            else
            {
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, "WR dieser Recordtype wird nicht unterstüzt.");
                }
                return "ERROR beim WeckAuftrag";
            }


        }
        /// <summary>
        /// Löscht einen Weckauftrag im Adapter
        /// </summary>
        /// <param name="RoomNr">Zimmernummer des zu löschenden Auftrags</param>
        public string LoescheWeckruf(int RoomNr)
        {
            if (RoomNr > 9999)
            {
                throw new System.ArgumentException(" Zimmernummer > 9999");
            }
            DateTime now = DateTime.Now;
            sendstring = "";
            // The cancel carries no wake-up time. TI, if listed, is the current time, and the
            // returned code 42 line also shows the current time.
            if (PrPara("WC", null))                             // es wird ein WC-Data benötigt
            {
                sendstring = "WC";
                if (PrPara("WC", "DA"))                         // Nachgefragtes Datum wird mitgesendet
                    sendstring = sendstring + "|DA" + now.ToString("yyMMdd");
                if (PrPara("WC", "TI"))                         // Nachgefragte Zeit wird mitgesendet
                    sendstring = sendstring + "|TI" + now.ToString("HHmmss");
                if (PrPara("WC", "RN"))
                    sendstring = sendstring + "|RN" + RoomNr.ToString();

                sendstring = sendstring + "|";

                if (sendCommand(sendstring))
                {
                    LfNr++;
                    LfNr %= 999;
                    return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} {5,4} ",
                        42, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), RoomNr, now.ToString("HHmm"));
                }
                else
                {

                    return "ERROR beim senden Cacel Weckruf";
                }
            }
            else
            {
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, "WC dieser Recordtype wird nicht unterstüzt.");
                }
                return "ERROR beim Weckruf Storno";
            }

        }
        /// <summary>
        /// sendet eine MessageEIn Kommando
        /// </summary>
        /// <param name="RoomNr">Zimmenmmer der Nachricht</param>
        public string SetMessage(int RoomNr)
        {
            if (RoomNr > 9999)
            {
                throw new System.ArgumentException(" Zimmernummer > 9999");
            }
            DateTime now = DateTime.Now;
            sendstring = "";
            // An RE entry that lists ML is required; the second check already implies the first.
            if (PrPara("RE", null))                             // es wird ein RE benötigt
                if (PrPara("RE", "ML"))                         // es wird ein RE ML benötigt
                {
                    sendstring = "RE";
                    if (PrPara("RE", "DA"))                         // Nachgefragtes Datum wird mitgesendet
                        sendstring = sendstring + "|DA" + now.ToString("yyMMdd");
                    if (PrPara("RE", "TI"))                         // Nachgefragte Zeit wird mitgesendet
                        sendstring = sendstring + "|TI" + now.ToString("HHmmss");
                    if (PrPara("RE", "RN"))
                        sendstring = sendstring + "|RN" + RoomNr.ToString();
                    // ML is always listed at this point, so the command always ends in MLY, for
                    // example "RE|RN101|MLY|".
                    if (PrPara("RE", "ML"))
                        sendstring = sendstring + "|MLY";


                    sendstring = sendstring + "|";

                    if (sendCommand(sendstring))
                    {
                        LfNr++;
                        LfNr %= 999;
                        return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} ",
                            31, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), RoomNr);
                    }
                    else
                    {

                        return "ERROR beim senden set Message";
                    }
                }
            {
                // Reached only when either check fails, because both branches inside the checks
                // return.
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, "RE MLY dieser Recordtype wird nicht unterstüzt.");
                }
                return "ERROR beim set Message";
            }
        }

        /// <summary>
        ///  löscht eine MessageEin im Zimmer 
        /// </summary>
        /// <param name="RoomNr">Zimmernummer</param>
        public string LoescheMessage(int RoomNr)
        {
            if (RoomNr > 9999)
            {
                throw new System.ArgumentException(" Zimmernummer > 9999");
            }
            DateTime now = DateTime.Now;
            sendstring = "";
            // Mirrors SetMessage but sends MLN and returns a code 32 line.
            if (PrPara("RE", null))                             // es wird ein RE benötigt
                if (PrPara("RE", "ML"))                         // es wird ein RE ML benötigt
                {
                    sendstring = "RE";
                    if (PrPara("RE", "DA"))                         // Nachgefragtes Datum wird mitgesendet
                        sendstring = sendstring + "|DA" + now.ToString("yyMMdd");
                    if (PrPara("RE", "TI"))                         // Nachgefragte Zeit wird mitgesendet
                        sendstring = sendstring + "|TI" + now.ToString("HHmmss");
                    if (PrPara("RE", "RN"))
                        sendstring = sendstring + "|RN" + RoomNr.ToString();
                    if (PrPara("RE", "ML"))
                        sendstring = sendstring + "|MLN";


                    sendstring = sendstring + "|";

                    if (sendCommand(sendstring))
                    {
                        LfNr++;
                        LfNr %= 999;
                        return string.Format("{0,2:00} {1,3:000} {2,-6} {3,-4} {4,-4} ",
                            32, LfNr, now.ToString("yyMMdd"), now.ToString("HHmm"), RoomNr.ToString());
                    }
                    else
                    {

                        return "ERROR beim senden reset Message";
                    }
                }
            {
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, "RE MLN dieser Recordtype wird nicht unterstüzt.");
                }
                return "ERROR beim reset Message";
            }
        }
        /// <summary>
        /// prüft ob ein bestimmte Parameter im übergebene Parameterstring enthalten ist.
        /// </summary>
        /// <param name="Parameterliste">Liste der Parameter</param>
        /// <param name="Parameter">einzelner gesuchtere Parameter</param>
        /// <returns></returns>
        private bool ParaOK(string Parameterliste, string Parameter)
        {
            // Reads the list as two-character codes from index 0, unlike PrPara, which starts at
            // index 5. A match must start at an even position.
            for (int i = 0; i < Parameterliste.Length; i += 2)
            {
                if (Parameterliste.Substring(i, 2) == Parameter)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// liefert den Parametersting eines bestimmten Datenteils z.B. RE
        /// aus der File mit der gezielt erstellten Befehlsliste
        /// </summary>
        /// <param name="wo">Liste der Befehle</param>
        /// <param name="was">gesuchte Bereich z.B. RE</param>
        /// <returns>Liste der gültigen Parameter </returns>
        private string getParameterListe(List<string> wo, string was)
        {
            // Returns everything from index 3 of the first entry whose record type matches was,
            // ignoring case, or an empty string if none does.
            for (int i = 0; i < Befehlsliste.Count; i++)
            {
                if (wo[i].Substring(0, 2).ToUpper() == was.ToUpper())
                {
                    return wo[i].Substring(3);
                }
            }
            return "";
        }
        /// <summary>
        /// pharset für einen bestimmten Parameterstring
        /// </summary>
        /// <param name="Wo">kompletter Datensatz aus der File in einer Liste</param>
        /// <param name="Was">gesuchte Parameter</param>
        /// <returns></returns>
        private string Pharse(string[] Wo, string Was)
        {
            // Works like getParameter but compares the prefix ignoring case and lets exceptions
            // propagate.
            for (int i = 0; i < Wo.Length; i++)
            {
                if (Wo[i].Length >= 2 && Wo[i].Substring(0, 2).ToUpper() == Was.ToUpper())
                {
                    return Wo[i].Substring(2);
                }
            }
            return "";
        }
        /// <summary>
        /// löst das Event sendComand aus, um den String extern zu versenden.
        /// </summary>
        /// <param name="e"></param>
        private bool sendCommand(string e)
        {
            // The event is raised directly, so a handler must be attached before any sending
            // method runs, or this call throws. The handler runs on the calling thread before the
            // method returns.
            sendComand(this, e);
            return true;
        }
    }
}
