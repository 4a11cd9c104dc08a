/*
 * Runs a polled serial-line protocol with a phone system, driven by repeated calls to alle_MS_Sec,
 * each of which takes one step of a state machine. When idle, it polls with 'T' to learn whether
 * records are waiting, requests each record with NACK and answers ACK or NACK. It also announces a
 * queued order with ENQ and sends it as a framed text. Received records go to DatenBehandeln,
 * which updates the extension table and inserts call records through OleDb. Outgoing orders come
 * from DatenZuSenden, which must fill outString and DataID before WARTE_ACK frames the text and
 * WARTE_OK deletes the row. Status, Timer1, Timer2, Fehler and DatenZuHolen carry the exchange
 * from one call to the next.
 */
using System;
using System.IO.Ports;
using System.Data;
using System.Data.OleDb;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportSource;
using CrystalDecisions.Shared;
//
// Alle klassen im Zusammenhang mit der Kommunikation von Business-Phoneserien
//
namespace DALNOREX
{
    /// <summary>
    /// One instance drives one serial port and keeps its protocol state in instance fields. The
    /// line status TelOK, the sequence number LaufendeNr and the configuration are static members
    /// of DALNOREX_Mainform.
    /// </summary>
    class BusinessPhoneClass
    {
        /// <summary>
        /// Single-byte protocol messages: NACK doubles as the request for the next record, ENQ
        /// announces an outgoing order and waits for ACK, and STX and ETX frame a payload whose
        /// checksum follows ETX. The poll letters 'T' and 't' are written inline in alle_MS_Sec.
        /// </summary>
        private static byte NACK = 0x15;
        private static byte ACK = 0x06;
        private static byte ENQ = 0x05;
        private static byte STX = 0x02;
        private static byte ETX = 0x03;

        /// <summary>
        /// Size of both port buffers. A receive reads at most 200 bytes, and a sent frame needs
        /// outString.Length + 3 bytes, so an order text must stay at or under 253 characters to
        /// fit.
        /// </summary>
        private static int BUFFLEN = 256;

        /// <summary>
        /// YDLE decides the next step, WARTE_T waits for the answer to a 'T' poll, WARTE_DAT waits
        /// for a record after NACK, WARTE_ACK waits for the ACK to ENQ, and WARTE_OK waits for the
        /// ACK after a sent frame. No branch assigns SENDE_EQU.
        /// </summary>
        private enum STATUS { YDLE, WARTE_T, WARTE_DAT, SENDE_EQU, WARTE_ACK ,WARTE_OK}
       
        private string ComNummer;
        private bool isOpen;
     
        /// <summary>
        /// Error counter shared by all states, with different limits. The port is reopened at once
        /// only while it is 0, and above 3 a missed ACK to ENQ switches to a 'T' test. Above 5 an
        /// unanswered poll clears TelOK, and above 10 a rejected order is deleted or a record with
        /// a bad checksum is accepted unprocessed.
        /// </summary>
        private int Fehler;

        private SerialPort ComPort;
        private STATUS Status;
        /// <summary>
        /// Ticks since the last state change. Each state compares it with its own limit (10 or 15
        /// ticks, SendeT, WarteAufDaten, or 300 for reopening the port), and most transitions set
        /// it back to 0.
        /// </summary>
        private int Timer1;
        /// <summary>
        /// Ticks since the last look into the order table; it grows in every state, so after a long
        /// exchange the order check can fire on the first idle tick.
        /// </summary>
        private int Timer2;
        /// <summary>
        /// Byte count of the last read in WARTE_DAT, including STX, ETX and the checksum; it is
        /// also passed to DatenBehandeln as Len.
        /// </summary>
        private int RxLen;

        /// <summary>
        /// ID of the TabAuftraege row whose text is in outString, used to delete that row after the
        /// final ACK or after too many NACKs.
        /// </summary>
        private int DataID;

        private byte[] inBuffer;
        private byte[] outBuffer;

        /// <summary>
        /// Payload of the current order without framing; an empty string means there is nothing to
        /// send.
        /// </summary>
        private string outString = "";
        /// <summary>
        /// The last record string passed to DatenBehandeln, with STX, ETX and a trailing NUL, used
        /// to recognise a byte-identical retransmission.
        /// </summary>
        private string alterSatz;
        /// <summary>
        /// Account code of the last call record, 0 when the record has none or it does not parse.
        /// </summary>
        private int AccountCode;
        /// <summary>
        /// Set when the phone system answers the poll with 't' and kept set after each received
        /// record, so YDLE keeps requesting records with NACK until a read brings nothing.
        /// </summary>
        private bool DatenZuHolen;
        /// <summary>
        /// Only configures the port (9600 baud, even parity, 8 data bits, one stop bit); the first
        /// call to alle_MS_Sec opens it.
        /// </summary>
        public BusinessPhoneClass(string inComNummer)
        {

            ComNummer = inComNummer;
            ComPort = new SerialPort(ComNummer, 9600, Parity.Even, 8, StopBits.One);
            inBuffer = new byte[BUFFLEN];
            outBuffer = new byte[BUFFLEN];

        }
        /// <summary>
        /// Returns the port settings as text; for the constructor's values this is " 9600 8 Even
        /// One".
        /// </summary>
        public string GetPara()
        { 
            return " " + ComPort.BaudRate.ToString() + " " + ComPort.DataBits.ToString() + " " + ComPort.Parity.ToString() + " " + ComPort.StopBits.ToString();
        }


        /// <summary>
        /// This handles one received record. Buffer starts with STX at index 0, so the type sits at
        /// offsets 1–2, the record number at 4–6, yyMMdd at 8–13, HHmm at 15–18 and the extension
        /// at 20–23. Len is the raw byte count including STX, ETX and the checksum, and it selects
        /// the call-record layout. The method returns false on a header or call-record parse failure
        /// and on a database error, which is also shown in a message box; the caller then sends
        /// NACK.
        /// </summary>
        private bool DatenBehandeln(string Buffer, int Len)
        {
            int Typ;
            int RegNummer;
            int Jahr;
            int Monat;
            int Tag;
            int Stunde;
            int Minute;
            int Nst;
            int Einheiten =0 ;
            string Dauer;
            string Rufnummer;
            string strKosten;
            double Kosten = 0;
            // Guest flag of the receiving extension as loaded from the table, false for a newly
            // added extension; the account-code step reads it, and it is later reused for the
            // checked-in test.
            bool isGast = false;
            try
            {
                // Each header field is parsed on its own so the message names the field; any
                // failure returns false before the database is opened.
                Typ = Convert.ToInt32(Buffer.Substring(1, 2));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Satztyp.", true);
                return false;
            }
            try
            {
                RegNummer = Convert.ToInt32(Buffer.Substring(4, 3));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Satznummer", true);
                return false;
            }
            try
            {
                Jahr = Convert.ToInt32(Buffer.Substring(8, 2));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Jahr", true);
                return false;
            }
            try
            {
                Monat = Convert.ToInt32(Buffer.Substring(10, 2));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Monat", true);
                return false;
            }
            try
            {
                Tag = Convert.ToInt32(Buffer.Substring(12, 2));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Tag", true);
                return false;
            }
            try
            {
                Stunde = Convert.ToInt32(Buffer.Substring(15, 2));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Stunde", true);
                return false;
            }
            try
            {
                Minute = Convert.ToInt32(Buffer.Substring(17, 2));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Tag", true);
                return false;
            }
            try
            {
                Nst = Convert.ToInt32(Buffer.Substring(20, 4));
            }
            catch
            {
                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Nebenstelle", true);
                return false;
            }
            // The typed dataset holds the whole extension table in memory, so its changes,
            // including a newly added extension, reach the database only through myAdapter.Update
            // at the end of the try block.
            GDEOBIDataSet myDS = new GDEOBIDataSet();

            string cmdString;
            cmdString = "SELECT * FROM TabelleNst";
            OleDbConnection myConnection = new OleDbConnection();
            OleDbDataAdapter myAdapter = new OleDbDataAdapter(cmdString, myConnection);
            // The command builder derives the UPDATE and INSERT commands that myAdapter.Update
            // uses from the SELECT, which requires the table to return a primary key.
            OleDbCommandBuilder myAdapterBuilder = new OleDbCommandBuilder(myAdapter);

            DataRow myTableRow;


            try
            {
                myConnection.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                // One open connection serves Fill, the call-record INSERT and Update; the finally
                // block closes it on every path, including the early returns inside the switch.
                myConnection.Open();
                bool isInTable = false;
                // The whole extension table is loaded and searched in memory. When the extension
                // is found, the loop breaks with i at its row; otherwise i ends at Count, which is
                // exactly the index of the row appended below. Row i is therefore the extension's
                // row in both cases.
                myAdapter.Fill(myDS.TabelleNst);
                int i;
                for (i = 0; i < myDS.TabelleNst.Count; i++)
                {
                    if (myDS.TabelleNst[i].Nst == Nst)
                    {
                        isInTable = true;
                        isGast = myDS.TabelleNst[i].Gast;
                        break;
                    }
                }
                if (!isInTable)
                {
                    DateTime now = DateTime.Now;

                    // An unknown extension gets the configured defaults, and check-in, check-out
                    // and last check-out all get the current time. Booleans are stored as their
                    // text "True" or "False".
                    myTableRow = myDS.TabelleNst.NewRow();
                    myTableRow["Nst"] = Nst.ToString();
                    myTableRow["Name"] = DALNOREX_Mainform.Conf.DefName;
                    myTableRow["Kostenstelle"] = DALNOREX_Mainform.Conf.DefKst.ToString();
                    myTableRow["Gast"] = DALNOREX_Mainform.Conf.DefGast.ToString();
                    myTableRow["KostenPP"] = DALNOREX_Mainform.Conf.DefGebPP.ToString();
                    myTableRow["RufUntrdr"] = DALNOREX_Mainform.Conf.DefRu.ToString();
                    myTableRow["GesKosten"] = 0;
                    myTableRow["CheckIn"] = now.ToString();
                    myTableRow["CheckOut"] = now.ToString();
                    myTableRow["LastCheckOut"] = now.ToString();
                    myTableRow["Eingecheckt"] = false.ToString();
                    myDS.TabelleNst.Rows.Add(myTableRow);
                    DALNOREX_Mainform.Meldung("Nst. " + Nst.ToString() + " hinzugefügt.", true);
                }

                myTableRow = myDS.TabelleNst.Rows[i];

                switch (Typ)
                {
                    case 00:
                        // The call-record layout depends on the received length: under 100 bytes
                        // it is the short form with no cost or account code, under 150 the number
                        // field moves to offset 41, and otherwise the number is 24 characters with
                        // the cost and account code 4 bytes further right. The short form carries no
                        // account code.
                        AccountCode = 0;
                        // Len is the raw count, so the thresholds include STX, ETX and the
                        // checksum: a payload of 96 characters gives Len 99 and the short form.
                        if (Len < 100)
                        {
                            try
                            {
                                Rufnummer = Buffer.Substring(36, 20);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Rufnummer", true);
                                return false;
                            }
                            try
                            {
                                Einheiten = Convert.ToInt32(Buffer.Substring(31, 4));
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Einheiten", true);
                                return false;
                            }
                            try
                            {
                                // The duration is taken from five digits as h:mm:ss, so "01234"
                                // becomes "0:12:34". In this short form Kosten stays 0, so any
                                // cost comes only from the units.
                                Dauer = Buffer.Substring(25, 1) + ":" + Buffer.Substring(26, 2) + ":" + Buffer.Substring(28, 2);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Gesp.Dauer", true);
                                return false;

                            }
                        }
                        else if (Len < 150)
                        {
                            try
                            {
                                Einheiten = Convert.ToInt32(Buffer.Substring(31, 4));
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Einheiten", true);
                                return false;
                            }
                            try
                            {
                                Dauer = Buffer.Substring(25, 1) + ":" + Buffer.Substring(26, 2) + ":" + Buffer.Substring(28, 2);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Gesp.Dauer", true);
                                return false;
                            }
                            try
                            {
                                Rufnummer = Buffer.Substring(41, 20);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Rufnummer", true);
                                return false;
                            }
                            // The decimal point is replaced with a comma before conversion, which
                            // relies on a culture that uses the comma as its decimal separator.
                            try
                            {
                                strKosten = Buffer.Substring(92, 11).Replace(".", ",");
                                Kosten = Convert.ToDouble(strKosten);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Kosten", true);
                                return false;
                            }
                            try
                            {
                                // An account code that does not parse is no error; it becomes 0
                                // and the call stays on its own extension.
                                AccountCode = Convert.ToInt32(Buffer.Substring(64, 4));
                            }
                            catch
                            {
                                AccountCode = 0;
                            }
                        }
                        else
                        {
                            try
                            {
                                Einheiten = Convert.ToInt32(Buffer.Substring(31, 4));
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Einheiten", true);
                                return false;
                            }
                            try
                            {
                                Dauer = Buffer.Substring(25, 1) + ":" + Buffer.Substring(26, 2) + ":" + Buffer.Substring(28, 2);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Gesp.Dauer", true);
                                return false;
                            }
                            try
                            {
                                Rufnummer = Buffer.Substring(41, 24);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Rufnummer", true);
                                return false;
                            }
                            try
                            {
                                strKosten = Buffer.Substring(96, 11).Replace(".", ",");
                                Kosten = Convert.ToDouble(strKosten);
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim umwandeln Kosten", true);
                                return false;
                            }
                            try
                            {
                                AccountCode = Convert.ToInt32(Buffer.Substring(68, 4));
                            }
                            catch
                            {
                                AccountCode = 0;
                            }
                        }
                        // When Ktrasf is set and the code names an existing extension, the call is
                        // booked on that extension. The loop reuses i, and the row charged changes
                        // only inside the branch below.
                        if (AccountCode > 0 && DALNOREX_Mainform.Conf.Ktrasf > 0)
                        {
                            isInTable = false;
                            for (i = 0; i < myDS.TabelleNst.Count; i++)
                            {
                                if (myDS.TabelleNst[i].Nst == AccountCode)
                                {
                                    isInTable = true;
                                    break;
                                }
                            }
                            if (isInTable)
                            {
                                // Ktrasf 1 allows the transfer only from a non-guest extension; 2
                                // or more allows it from any extension.
                                if (DALNOREX_Mainform.Conf.Ktrasf > 1 || !isGast)
                                {
                                    myTableRow = myDS.TabelleNst.Rows[i];
                                    // The originating extension is kept in front of the number. A
                                    // call from 1234 with code 5678 to 089123 is stored on 5678 as
                                    // "(1234)089123".
                                    Rufnummer = "(" + Nst.ToString() + ")" + Rufnummer;
                                    Nst = AccountCode;
                                }
                            }
                            else
                            {
                                // When the code names no extension, only a message is given and
                                // the call stays on the original extension.
                                DALNOREX_Mainform.Meldung("Nst." + Nst.ToString() + " Fehler! Account Code = " + AccountCode.ToString(), true);
                            }
                        }
                        // Price per unit, total cost and total units come from the row charged. A
                        // missing or unparsable value, such as DBNull, which converts to an empty
                        // string, leaves 0.
                        double KostenPP = 0;
                        try
                        {
                            KostenPP = Convert.ToDouble(myTableRow["KostenPP"].ToString());
                        }
                        catch { }
                        double GesKosten = 0;
                        try
                        {
                            GesKosten = Convert.ToDouble(myTableRow["GesKosten"].ToString());
                        }
                        catch { }
                        int GesEinheiten = 0;
                        try
                        {
                            GesEinheiten = Convert.ToInt32(myTableRow["Einheiten"].ToString());
                        }
                        catch { }
                        // When the phone system sends no units, they are derived from the cost
                        // divided by the configured KostenPP, rounded to the nearest integer, for
                        // example 1.20 / 0.12 = 10.
                        if (Einheiten == 0)
                        {
                            // This divides by the configured Conf.KostenPP, not by the row's
                            // KostenPP, and Convert.ToInt32 rounds halves to even, so 2.5 becomes
                            // 2. A configured price of 0 gives a non-finite quotient, the
                            // conversion throws, and the outer catch returns false.
                            Einheiten = Convert.ToInt32(Kosten / DALNOREX_Mainform.Conf.KostenPP);
                        }
                        // The total grows by the row's own price per unit times units, but it is
                        // stored only when units are above 0.
                        GesKosten += KostenPP * Einheiten;
                        // A call that ends with 0 units, such as a short-form record without
                        // units, writes neither a call row nor new totals.
                        if (Einheiten > 0 )
                        {
                            // The stored cost is recomputed from the extension's price and
                            // replaces the received cost. For example, 10 units at KostenPP 0.15
                            // give 1.50, which is added to GesKosten, while Einheiten grows by 10.
                            Kosten = KostenPP * Einheiten;
                            myTableRow["GesKosten"] = GesKosten;
                            myTableRow["Einheiten"] = (GesEinheiten + Einheiten).ToString();
                            // The record carries a two-digit year, e.g. 26 for 2026.
                            DateTime myDT = new DateTime(2000 + Jahr, Monat, Tag, Stunde, Minute, 0);
                            // Nst, the time and the cost go into the SQL text, the date in the
                            // current culture's format and the cost as "0.00" in that culture.
                            // Dauer and Rufnummer are bound to the two ? markers. OleDb binds by
                            // position, not by name, so the AddWithValue order must match the
                            // markers. This insert runs before Update saves the totals.
                            cmdString = "INSERT INTO TabelleGsp (Nst, Wann, Dauer, Rufnummer, Kosten,Typ) VALUES (" + Nst + ",'" + myDT + "',?,?,'" + Kosten.ToString("0.00") + "',0)";
                            OleDbCommand myCommand = new OleDbCommand(cmdString, myConnection);
                            myCommand.Parameters.AddWithValue("@Dauer", Dauer + " ");
                            myCommand.Parameters.AddWithValue("@Rufnummer", Rufnummer);
                            myCommand.ExecuteNonQuery();

                            try
                            {
                                // The guest and checked-in flags come from the row charged, which
                                // after a transfer is the account-code extension; costs on a guest
                                // extension that is not checked in are reported.
                                isGast = Convert.ToBoolean(myTableRow["Gast"].ToString());
                            }
                            catch
                            {
                                isGast = false;
                            }
                            if (isGast)
                            {
                                try
                                {
                                    isGast = Convert.ToBoolean(myTableRow["Eingecheckt"].ToString());
                                }
                                catch
                                {
                                    isGast = false;
                                }
                                if (!isGast)
                                {
                                    DALNOREX_Mainform.Meldung("bei ausgecheckter Nst. " + Nst.ToString() + " sind Kosten angefallen.", false);
                                }
                            }
                        }

                        break;
                    case 10:
                        break;
                    case 20:
                        break;
                    case 30:
                        break;
                    case 31:
                        break;
                    case 32:
                        break;
                    case 33:
                        break;
                    case 34:
                        break;
                    case 35:
                        break;
                    case 36:
                        break;
                    case 37:
                        break;
                    case 38:
                        break;
                    case 39:
                        break;
                    case 40:
                        // The wake-up time and who set it come from offsets 88–89, 90–91 and 93. A
                        // field that does not parse stays 0, so a record too short for these
                        // offsets reads as 00:00 set by the guest.
                        int WR_Stunde=0;
                        int WR_Minute=0;
                        int Status = 0;
                        try
                        {
                            WR_Stunde = Convert.ToInt32(Buffer.Substring(88, 2));
                        }
                        catch
                        {
                        }
                        try
                        {
                            WR_Minute = Convert.ToInt32(Buffer.Substring(90, 2));
                        }
                        catch
                        {
                        }
                        try
                        {
                            Status = Convert.ToInt32(Buffer.Substring(93, 1));
                        }
                        catch
                        {
                        }
                        try
                        {
                            // Year 1 carries only the time of day. An hour above 23 or a minute
                            // above 59 throws here, and the catch reports it without changing the
                            // row, but the record is still acknowledged.
                            DateTime WR_Zeit = new DateTime(1,1,1,WR_Stunde, WR_Minute, 0);
                            myTableRow["Weckzeit"] = WR_Zeit.ToString();
                            WR_Zeit = DateTime.Now;
                            // Status 0 means the guest set the wake-up call; any other value is
                            // shown as reception. The text carries the current time, not the
                            // wake-up time.
                            if (Status == 0)
                            {
                                myTableRow["WR_Meldung"] = "Weckruf gesetzt durch Gast um " + WR_Zeit.ToString("HH:mm");
                            }
                            else
                            {
                                myTableRow["WR_Meldung"] = "Weckruf gesetzt durch Reception um " + WR_Zeit.ToString("HH:mm");
                            }
                            myTableRow["W_Aktuell"] = true.ToString();
                            if (DALNOREX_Mainform.Conf.WeckRufDatenAnz)
                            {
                                DALNOREX_Mainform.Meldung(Buffer, false);
                            }
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("falsche Weckzeit empfangen.", true);
                            break;
                        }
                        break;
                    case 41:
                        int myStunde = 0;
                        int myMinute = 0;
                        Status = 0;
                        try
                        {
                            myStunde = Convert.ToInt32(Buffer.Substring(88, 2));
                        }
                        catch
                        {
                        }
                        try
                        {
                            myMinute = Convert.ToInt32(Buffer.Substring(90, 2));
                        }
                        catch
                        {
                        }
                        try
                        {
                            Status = Convert.ToInt32(Buffer.Substring(93, 1));
                        }
                        catch
                        {
                        }
                        // This constructor sits outside any inner try, so an invalid hour or
                        // minute reaches the outer catch and the record is answered with NACK.
                        DateTime Weckzeit = new DateTime(1,1,1,myStunde, myMinute,0);
                        myTableRow["Weckzeit"] = Weckzeit.ToString();
                        if (Status == 0)
                        {
                            // Here the text shows the reported time; statuses other than 0 and 1
                            // are shown as a fault with their number.
                            myTableRow["WR_Meldung"] = "Weckruf beantwortet durch Gast um " + Weckzeit.ToString("HH:mm");
                        }
                        else if (Status == 1)
                        {
                            myTableRow["WR_Meldung"] = "Weckruf beantwortet durch Reception um " + Weckzeit.ToString("HH:mm");
                        }
                        else
                        {
                            myTableRow["WR_Meldung"] = "Weckruf Störung (Status = "+Status.ToString()+") " + Weckzeit.ToString("HH:mm");
                        }
                        myTableRow["W_Aktuell"] = false.ToString();
                        if (DALNOREX_Mainform.Conf.WeckRufDatenAnz)
                        {
                            DALNOREX_Mainform.Meldung(Buffer, false);
                        }
                        break;
                    case 42:
                         int gStunde=0;
                        int gMinute=0;
                        try
                        {
                            // The time comes from the header's HHmm field, and the stored Weckzeit
                            // keeps its previous value.
                            gStunde = Convert.ToInt32(Buffer.Substring(15, 2));
                        }
                        catch
                        {
                        }
                        try
                        {
                            gMinute = Convert.ToInt32(Buffer.Substring(17, 2));
                        }
                        catch
                        {
                        }
                        DateTime gJETZT = new DateTime(1,1,1,gStunde, gMinute, 0);
                        myTableRow["WR_Meldung"] = "Weckruf gelöscht um " + gJETZT.ToString("HH:mm");
                        myTableRow["W_Aktuell"] = false.ToString();
                        if (DALNOREX_Mainform.Conf.WeckRufDatenAnz)
                        {
                            DALNOREX_Mainform.Meldung(Buffer, false);
                        }
                        break;
                    case 43:
                        // Type 43 blocks the extension's outside-line permission and type 44 frees
                        // it.
                        myTableRow["Amtsberechtigung"] = "gesperrt";
                        break;
                    case 44:
                        myTableRow["Amtsberechtigung"] = "frei";
                        break;

                    // equipment status received
                    case 45:
                            int myDidrtr = 0;
                            try
                            {
                                // A missing or unparsable field stores "0".
                                myDidrtr = Convert.ToInt32(Buffer.Substring(25, 2));
                            }
                            catch
                            {
                            }
                            myTableRow["DIDRTR"] = myDidrtr.ToString();
                        break;
                    case 46:
                        break;
                    case 47:
                        break;
                    case 48:
                        break;
                    case 49:
                        break;
                    case 50:
                        // The room state at 83–86 defaults to 3, "nicht OK", when it does not
                        // parse; values outside 0–3 leave ZiZustand unchanged.
                        int myZiZustand = 3;
                        try
                        {
                            myZiZustand = Convert.ToInt32(Buffer.Substring(83, 4));
                        }
                        catch
                        {
                        }
                        switch (myZiZustand)
                        {
                            case 0:
                                 myTableRow["ZiZustand"] = "gereinigt";
                                break;
                            case 1:
                                 myTableRow["ZiZustand"] = "n. gereinigt";
                                break;
                            case 2:
                                 myTableRow["ZiZustand"] = "geprüft";
                                break;
                            case 3:
                                 myTableRow["ZiZustand"] = "nicht OK";
                                break;
                        }

                        break;
                    case 51:
                        int myTelZustand = 0;
                        try
                        {
                            // The phone state at 97 defaults to 0, "n. angesteckt", when it does
                            // not parse; values outside 0–4 leave TelZustand unchanged.
                            myTelZustand = Convert.ToInt32(Buffer.Substring(97, 1));
                        }
                        catch
                        {
                        }
                        switch (myTelZustand)
                        {
                            case 0:
                                myTableRow["TelZustand"] = "n. angesteckt";
                                break;
                            case 1:
                                myTableRow["TelZustand"] = "aufgelegt";
                                break;
                            case 2:
                                myTableRow["TelZustand"] = "besetzt";
                                break;
                            case 3:
                                myTableRow["TelZustand"] = "aufgel. m. MSG";
                                break;
                            case 4:
                                myTableRow["TelZustand"] = "bes. m. MSG";
                                break;

                        }

                        break;
                    case 52:
                        break;
                }

                //datasource aktuelisieren
                myAdapter.Update(myDS.TabelleNst);
            }
            catch (Exception ex)
            {
                // Any database error, including one from Update after the call row was already
                // inserted, is shown in a message box and returns false.
                System.Windows.Forms.MessageBox.Show(ex.ToString(), "ERROR",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return false;
            }
            finally
            {
                myConnection.Close();
            }
            // Types with an empty case or no case at all also end here and are acknowledged; their
            // only effect can be a newly added extension.
            return true;
        }

        /// <summary>
        /// This reads the first row of TabAuftraege and builds the fixed-width text for that order
        /// in outString, returning true only when there is something to send. DataID keeps the row
        /// ID, so the row can be deleted after the ACK. When the table is empty or a field fails to
        /// convert, outString stays empty and false is returned; such a row is deleted.
        /// </summary>
        private bool DatenZuSenden()
        {
            string cmdString;
            // There is no ORDER BY, so the order sent is the first row the provider returns.
            cmdString = "SELECT * FROM TabAuftraege";
            
            OleDbConnection myConnection = new OleDbConnection();
            OleDbCommand myCommand = new OleDbCommand(cmdString, myConnection);

            try
            {
                myConnection.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                myConnection.Open();      
                OleDbDataReader reader = myCommand.ExecuteReader();
                // Cleared first, so that a failed read or an empty table cannot resend the
                // previous order's text.
                outString = "";
                if (reader.Read())
                {
                    try
                    {
                        DataID = Convert.ToInt32(reader["ID"].ToString());
                        int iType = Convert.ToInt32(reader["Typ"].ToString());
                        int iNst = Convert.ToInt32(reader["Nst"].ToString());
                        string myName = reader["Gastname"].ToString();
                        // Every column, W_Zeit included, is converted for every order type, even
                        // for those that do not use it. A failed conversion in any of them sends
                        // the row to the catch below, where it is deleted.
                        DateTime uhrZeit = Convert.ToDateTime(reader["W_Zeit"].ToString());
                        string myPara1 = reader["Para_1"].ToString();
                        string myPara2 = reader["Para_2"].ToString();
                        string myPara3 = reader["Para_3"].ToString();
                        string myPara4 = reader["Para_4"].ToString();
                        DateTime myNow = DateTime.Now;
                        // The sequence number is counted before formatting and wraps from 999 to
                        // 0. It also advances when the order is built but not sent because TelOK
                        // is false, so a waiting order gets a new number on each try.
                        DALNOREX_Mainform.LaufendeNr++;
                        DALNOREX_Mainform.LaufendeNr = DALNOREX_Mainform.LaufendeNr % 1000;
                        switch (iType)
                        {
                            case 60:
                                // The name field is 35 columns and both dates are today's date;
                                // the fixed "006" stands where types 61 and 62 put Para_2.
                                // Alignment pads but does not truncate, so a longer name widens
                                // the record.
                                string PC_AlleGebAus = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} {4,-35} {2,6:yyMMdd} {2,6:yyMMdd} 006 0 0 ";
                                // The char ' ' fills the name field with 35 spaces.
                                outString = String.Format(PC_AlleGebAus,60,DALNOREX_Mainform.LaufendeNr, myNow,iNst,' ');
                                break;
                            case 61:
                                string PC_AlleGebEin = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} {4,-35} {2,6:yyMMdd} {2,6:yyMMdd} {5,3:000} 0 0 ";
                                // Para_2 must hold an integer, because it is formatted into a
                                // three-digit field; otherwise the convert throws, and the catch
                                // deletes this order.
                                outString = String.Format(PC_AlleGebEin,61, DALNOREX_Mainform.LaufendeNr, myNow, iNst,myName,Convert.ToInt32(myPara2));
                                break;
                            case 62:
                                string PC_AlleEinzGeb = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} {4,-35} {2,6:yyMMdd} {2,6:yyMMdd} {5,3:000} 0 0 ";
                                outString = String.Format(PC_AlleEinzGeb,62,DALNOREX_Mainform.LaufendeNr, myNow, iNst,myName,Convert.ToInt32(myPara2));
                                break;
                            case 63:
                                // The header alone: type 63, sequence 7 and extension 12 give "63
                                // 007 yyMMdd HHmm 12  " plus a trailing space, with the extension
                                // padded to four columns.
                                string PC_AlleGastAus = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ";
                                outString = String.Format(PC_AlleGastAus,63,DALNOREX_Mainform.LaufendeNr,myNow,iNst);
                                break;
                            case 64:
                                string PC_AlleGastEin = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ";
                                outString = String.Format(PC_AlleGastEin,64,DALNOREX_Mainform.LaufendeNr,myNow,iNst);
                                break;
                            case 65:
                                string PC_WACKU = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} {5,-62} {4,4:HHmm} ";
                                // The ' ' argument becomes 62 spaces, followed by the wake-up time
                                // from W_Zeit as HHmm.
                                outString = String.Format(PC_WACKU,65,DALNOREX_Mainform.LaufendeNr,myNow,iNst,uhrZeit,' ');
                                break;
                            case 66:
                                string PC_WAGAS = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} {5,-62} {4,4:HHmm} ";
                                outString = String.Format(PC_WAGAS,66,DALNOREX_Mainform.LaufendeNr,myNow,iNst,uhrZeit,' ');
                                break;
                            case 67:
                                string PC_WALOE = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ";
                                outString = String.Format(PC_WALOE,67,DALNOREX_Mainform.LaufendeNr,myNow,iNst);
                                break;
                            case 68:
                                string PC_WASTOE = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ";
                                outString = String.Format(PC_WASTOE,68,DALNOREX_Mainform.LaufendeNr,myNow,iNst);
                                break;
                            case 69:
                                int myW_Status;
                                try
                                {
                                    // Para_1 holds the status code; text that does not parse is
                                    // sent as 11.
                                    myW_Status = Convert.ToInt32(myPara1);
                                }
                                catch
                                {
                                    myW_Status = 11;
                                }
                                // {4,02:00} is a two-column field with two digits, so 5 is sent as
                                // "05".
                                string PC_WAABS = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} {4,02:00} ";
                                outString = String.Format(PC_WAABS,69, DALNOREX_Mainform.LaufendeNr, myNow, iNst, myW_Status);
                                break;
                            case 71:
                                string EQ_Anford = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ";
                                outString = String.Format(EQ_Anford, 71, DALNOREX_Mainform.LaufendeNr, myNow, iNst);
                                break;
                            // Any type without its own case, 70 included, is sent as type 72 with
                            // the plain header.
                            default:
                                string PTEST = "{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ";
                                outString = String.Format(PTEST, 72, DALNOREX_Mainform.LaufendeNr, myNow, iNst);
                                break;

                        }
                    }
                    catch
                    {
                        // A row whose fields do not convert can never be sent; it is deleted so
                        // that it does not block the orders behind it.
                        outString = "";
                        // The reader is closed first because ADO.NET allows no further command on
                        // a connection while a DataReader is open on it.
                        reader.Close();
                        OleDbCommand loeschen = new OleDbCommand("DELETE * FROM TabAuftraege WHERE ID = ?", myConnection);
                        loeschen.Parameters.AddWithValue("@ID", DataID);
                        loeschen.ExecuteNonQuery();
                        DALNOREX_Mainform.Meldung("Fehlerhaften Datensatz gelöscht aus Auftragsdatei", true);
                    }
                }

            }
            catch 
            {
                // Opening the database or reading the table failed; outString may still be empty,
                // and then false is returned.
                DALNOREX_Mainform.Meldung("Fehler beim lesen der Auftragsdatei", true);
            }
            finally
            {
                myConnection.Close();
            }
            if (outString.Length > 0) return true;
            return false;
        }
       

        /// <summary>
        /// Takes one protocol step per call and returns a status text. Each call is one tick, and
        /// every timeout is counted in calls. At most one byte or one frame is written per call.
        /// </summary>
        public string alle_MS_Sec()
        {
            string myCmd;
            OleDbConnection myConnection;
            OleDbCommand myCommand;

            Timer1++;  // MS vergangene Zeit wird sekundenweise ermittelt.
            Timer2++;
            // The port is opened on demand, and no protocol step runs while it is closed.
            if (isOpen == false)
            {
                try
                {
                    // The first attempt happens at once; after a failure Fehler is nonzero, so the
                    // next attempt waits for more than 300 ticks.
                    if (Fehler == 0 || Timer1 > 300)
                    {
                        ComPort.Handshake = Handshake.None;
                        ComPort.ReadTimeout = 50;
                        ComPort.WriteTimeout = 500;
                        ComPort.Open();
                        isOpen = true;
                        DALNOREX_Mainform.Meldung("V24 " + ComNummer + " geöffnet.", false);
                        Status = STATUS.YDLE;
                        Fehler = 0;
                        return "OPENOK";
                    }
                    else
                    {
                        return "ERROR";
                    }

                }
                catch (Exception ex)
                {
                    // A failed open restarts the 300-tick wait.
                    DALNOREX_Mainform.Meldung(ex.Message + " " + ComNummer + " kann nicht geöffnet werden.", true);
                    isOpen = false;
                    Fehler++;
                    Timer1 = 0;
                    return "ERROR";
                }


            }
            switch (Status)
            {
                case STATUS.YDLE:
                    
                    // A waiting record is requested with NACK, and the reply is read in WARTE_DAT.
                    if (DatenZuHolen)
                    {
                        outBuffer[0] = NACK;
                        try
                        {
                            ComPort.Write(outBuffer, 0, 1);
                            Fehler = 0;
                            Timer1 = 0;
                            Status = STATUS.WARTE_DAT;
                            return "sende NACK";
                        }
                        catch
                        {
                           return "Fehler beim Senden von NACK";
                        }
                    }
                    else
                    {
                        // On every tick where Timer2 exceeds 9, the order table is checked, and on
                        // such a tick no 'T' poll is sent even when one is due.
                        if (Timer2 > 9)
                        {
                            Timer2 = 0;
                            // DatenZuSenden runs first, so outString, DataID and the sequence
                            // number are updated even when TelOK is false and nothing is sent.
                            if (DatenZuSenden() && DALNOREX_Mainform.TelOK)
                            {

                                outBuffer[0] = ENQ;
                                try
                                {
                                    ComPort.Write(outBuffer, 0, 1);
                                    Timer1 = 0;
                                    Status = STATUS.WARTE_ACK;
                                    return "sende ENQ";
                                }
                                catch
                                {
                                    return "Fehler beim Senden von ENQ";
                                }

                            }
                        }
                        else if(Timer1 > DALNOREX_Mainform.Conf.SendeT)
                        {
                            // When no order check fires and more than SendeT ticks have passed,
                            // the phone system is polled with 'T' to learn whether it holds
                            // records.
                            outBuffer[0] = (byte)'T';
                            try
                            {
                                ComPort.Write(outBuffer, 0, 1);
                                Timer1 = 0;
                                Status = STATUS.WARTE_T;
                                return "sende 'T'";
                            }
                            catch
                            {
                                return "Fehlerbeim Senden von 'T'";
                            }
                        }
                    }
                    return "IDLE";
                case STATUS.WARTE_OK:
                    try
                    {
                        // ReadTimeout is 50 ms; a timeout or any read error is treated as byte 0,
                        // which matches no reply.
                        ComPort.Read(inBuffer, 0, 1);
                    }
                    catch
                    {
                        inBuffer[0] = 0;
                    }
                    // Only the final ACK removes the order, using the DataID that DatenZuSenden
                    // loaded.
                    if (inBuffer[0] == ACK)
                    {
                        //update
                        myCmd = "DELETE * FROM TabAuftraege WHERE ID = " + DataID;

                        myConnection = new OleDbConnection();
                        myCommand = new OleDbCommand(myCmd, myConnection);

                        try
                        {
                            myConnection.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                            myConnection.Open();
                            myCommand.ExecuteNonQuery();
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim löschen der Auftragsdatei", true);
                        }
                        finally
                        {
                            myConnection.Close();
                        }

                        Timer1 = 0;
                        Status = STATUS.YDLE;
                        return "OK(ACK) nach Senden der Daten";
                    }
                    else if(inBuffer[0] == NACK)
                    {
                        // A rejected order stays in the table and is rebuilt at a later check.
                        // Once more than 10 errors have built up since the last reset, it is
                        // deleted.
                        Fehler++;
                        if(Fehler > 10)
                        { 
                        //  löschen Fehler.
                            myCmd = "DELETE * FROM TabAuftraege WHERE ID = " + DataID;

                            myConnection = new OleDbConnection();
                            myCommand = new OleDbCommand(myCmd, myConnection);

                            try
                            {
                                myConnection.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                                myConnection.Open();
                                myCommand.ExecuteNonQuery();
                            }
                            catch
                            {
                                DALNOREX_Mainform.Meldung("Fehler beim löschen der Auftragsdatei", true);
                            }
                            finally
                            {
                                myConnection.Close();
                            }
                            DALNOREX_Mainform.Meldung("Fehlerhaften Datensatz gelöscht aus Auftragsdatei", true);
                        }
                        Timer1 = 0;
                        Status = STATUS.YDLE;
                        return "NACK nach Senden der Daten";
                    }
                    else
                    {
                        // Without a reply for more than 15 ticks, the order stays and is retried
                        // after the next check.
                        if (Timer1 > 15)
                        {
                            Fehler++;
                            Timer1 = 0;
                            Status = STATUS.YDLE;
                            return "kein OK nach senden";
                        }
                        else
                        {
                            return "warte auf OK(ACK)";
                        }
                    }
                    
                case STATUS.WARTE_ACK:
                    try
                    {
                        ComPort.Read(inBuffer, 0, 1);
                    }
                    catch
                    {
                        inBuffer[0] = 0;
                    }
                    if (inBuffer[0] == ACK)
                    {
                        // The text is turned into single bytes: ASCII is copied, the six German
                        // umlauts get fixed values, and any other non-ASCII character takes the
                        // first byte of its code page 850 encoding.
                        byte[] outArray = new byte[BUFFLEN];
                        // convert outstring to conether partner readonly ASCII


                        for (int s = 0; s < outString.Length; s++)
                        {
                            if (outString[s] > 127)
                            {
                                if (outString[s] == 'ö')
                                {
                                    outArray[s] = 148;
                                }
                                else if (outString[s] == 'Ö')
                                {
                                    outArray[s] = 153;
                                }
                                else if (outString[s] == 'ü')
                                {
                                    outArray[s] = 129;
                                }
                                else if (outString[s] == 'Ü')
                                {
                                    outArray[s] = 154;
                                }
                                else if (outString[s] == 'ä')
                                {
                                    outArray[s] = 132;
                                }
                                else if (outString[s] == 'Ä')
                                {
                                    outArray[s] = 142;
                                }
                                else
                                {
                                    outArray[s] = System.Text.Encoding.GetEncoding(850).GetBytes(outString.Substring(s, 1))[0];
                                }
                            }
                            else
                            {
                                outArray[s] = (byte)outString[s];   
                            }
                        }

                        inBuffer[0] = 0;
                        byte checkSum = 0;

                        // The frame holds STX, the payload, ETX and a checksum that is the XOR of
                        // all payload bytes and ETX, but not STX. For the payload "A" (0x41), the
                        // checksum is 0x41 ^ 0x03 = 0x42, and four bytes are written.
                        outBuffer[0] = STX;
                        int i = 0;
                        for (i = 0; i < outString.Length; i++)
                        {
                            checkSum ^= outArray[i];
                            outBuffer[i + 1] = outArray[i];
                        }
                        checkSum ^= ETX;
                        outBuffer[i + 1] = ETX;
                        outBuffer[i + 2] = checkSum;
                        try
                        {
                            if (DALNOREX_Mainform.Conf.SendeDatenAnz) 
                            {
                                DALNOREX_Mainform.Meldung("->(" + outString.Length.ToString() + ") " + outString, false);
                            }
                            // The display shows the text before conversion, while the bytes
                            // written are the framed, converted ones, outString.Length + 3 in all.
                            ComPort.Write(outBuffer, 0, outString.Length + 3);
                            Timer1 = 0;
                            Status = STATUS.WARTE_OK;
                            return "warte auf ACK";
                        }
                        catch
                        {
                            return "Fehler Daten senden";
                        }
                    }
                    else if (Timer1 > 10)
                    {
                        // The count grows with each missed ACK. Once the accumulated errors exceed
                        // 3, a 'T' test replaces the return to idle.
                        Fehler++;

                        if (Fehler > 3) // Nach mehr als 3 Fehlern anstatt Poll 'T' senden.
                        {
                            outBuffer[0] = (byte)'T';
                            try
                            {
                                ComPort.Write(outBuffer, 0, 1);
                                Timer1 = 0;
                                Status = STATUS.WARTE_T;
                                return "sende 'T'";
                            }
                            catch
                            {
                                return "Fehlerbeim Senden von 'T'";
                            }

                        }
                        Timer1 = 0;
                        Status = STATUS.YDLE;
                        return "keine Antwort auf ENQ";
                    }
                    else
                    {
                        return "warte auf ACK";
                    }
                case STATUS.WARTE_T:
                    try
                    {
                        ComPort.Read(inBuffer, 0, 1);
                    }
                    catch
                    {
                        inBuffer[0] = 0;
                    }
                    // A lowercase 't' means the phone system holds records to fetch and an
                    // uppercase 'T' means it holds none. Either answer marks the line as working
                    // and clears the error count.
                    if (inBuffer[0] == 't')
                    {
                        DatenZuHolen = true;
                        Timer1 = 0;
                        Fehler = 0;
                        DALNOREX_Mainform.TelOK = true;
                        Status = STATUS.YDLE;
                        inBuffer[0] = 0;
                        return " Daten zu holen.";
                    }
                    else if (inBuffer[0] == (byte)'T')
                    {
                        DatenZuHolen = false;
                        Timer1 = 0;
                        Fehler = 0;
                        DALNOREX_Mainform.TelOK = true;
                        Status = STATUS.YDLE;
                        inBuffer[0] = 0;
                        return " keine Daten zu holen.";
                    }
                    else
                    {
                        // After more than 15 ticks without an answer, the poll counts as failed.
                        // Above 5 accumulated errors TelOK is cleared, which stops orders from
                        // being sent until a poll is answered again.
                        if (Timer1 > 15)
                        {
                            Fehler++;
                            if (Fehler > 5)
                            {
                                DALNOREX_Mainform.TelOK = false;
                            }
                            Timer1 = 0;
                            Status = STATUS.YDLE;
                            return "keine Antwort auf 'T";
                        }
                        else
                        {
                            return "warte auf Testantwort";
                        }
                    }
                case STATUS.WARTE_DAT:
                    // Reading waits WarteAufDaten ticks after the NACK so the record can arrive.
                    // Read then returns what the port has buffered, up to 200 bytes, and throws a
                    // TimeoutException if nothing came within ReadTimeout.
                    if (Timer1 > DALNOREX_Mainform.Conf.WarteAufDaten)
                    {
                        try
                        {
                            byte checkSum = 0;
                            RxLen = 0;
                            inBuffer[0] = 0;
                            RxLen = ComPort.Read(inBuffer, 0, 200);
                            // A read of 10 bytes or fewer counts as no record and ends the
                            // fetching.
                            if (RxLen > 10)
                            {
                                // The check mirrors the sending side: XOR from the byte after STX
                                // up to and including ETX, compared with the last byte.
                                for (int s = 1; s < RxLen - 1; s++)
                                {
                                    checkSum ^= inBuffer[s];
                                }
                                if (checkSum == inBuffer[RxLen - 1])
                                {
                                    // The checksum byte becomes 0, so Buffer holds STX at index 0,
                                    // the payload, ETX and a NUL. Buffer.Substring(1, RxLen - 3)
                                    // is then the payload alone, for example 57 characters when
                                    // RxLen is 60.
                                    inBuffer[RxLen - 1] = 0;
                                    string Buffer = "";
                                    for (int ii = 0; ii < RxLen; ii++)
                                    {
                                        Buffer += (char)inBuffer[ii];
                                    }
                                    if (DALNOREX_Mainform.Conf.GspDatenAnz)
                                    {
                                        DALNOREX_Mainform.Meldung("<-(" + RxLen .ToString() + ") " + Buffer.Substring(1, RxLen - 3), false);
                                    }
                                    // A record identical to the previous one is acknowledged
                                    // without processing, so a repeated transmission is not booked
                                    // twice.
                                    if (alterSatz != Buffer)
                                    {
                                        if (DatenBehandeln(Buffer, RxLen))
                                        {
                                            outBuffer[0] = ACK;
                                            Fehler = 0;
                                         }
                                         else
                                         {
                                            DALNOREX_Mainform.Meldung("<-" + Buffer.Substring(1, RxLen - 3), true);
                                            outBuffer[0] = NACK;
                                            Fehler++;
                                        }
                                        alterSatz = Buffer;
                                    }
                                    else
                                    {
                                        outBuffer[0] = ACK;
                                        Fehler = 0;
                                    }
                                }
                                else
                                {
                                    // A bad checksum is answered with NACK so the phone system
                                    // repeats the record. Once more than 10 errors have built up,
                                    // the record is acknowledged unprocessed so the exchange can
                                    // go on.
                                    if (Fehler > 10)
                                    {
                                        outBuffer[0] = ACK;
                                        Fehler = 0;
                                    }
                                    else
                                    {
                                        outBuffer[0] = NACK;
                                        Fehler++;
                                    }
                                }
                                try
                                {
                                    ComPort.Write(outBuffer, 0, 1);
                                    // DatenZuHolen stays set, so the next idle tick sends NACK
                                    // again for the next record and, when that write succeeds,
                                    // sets Timer1 to 0.
                                    Timer1 = DALNOREX_Mainform.Conf.SendeT - 2;
                                    Status = STATUS.YDLE;
                                    DatenZuHolen = true;
                                    return "sende " + outBuffer[0].ToString();
                                }
                                catch
                                {
                                    return "Fehlerbeim Senden von ACK ";
                                }
                                
                            }
                            else
                            {
                                // Nothing is written here; YDLE sends the next 'T' poll once
                                // Timer1 exceeds SendeT.
                                Timer1 = 0;
                                Status = STATUS.YDLE;
                                DatenZuHolen = false;
                                return "sende 'T'";
                            }
                        }
                        catch
                        {
                            // A read timeout or port error also ends the fetching until the next
                            // 't' answer.
                            Status = STATUS.YDLE;
                            DatenZuHolen = false;
                            Timer1 = 0;
                            return "Keine Daten auf Anforderung.";
                        }
                    }
                    else
                    {
                        return "Warte aus Daten";
                    }
                // Only SENDE_EQU reaches this branch, and no branch assigns that state.
                default:
                    return "FEHLER";
            }
        }
    }
}
