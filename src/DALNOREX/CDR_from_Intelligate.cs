/*
 * Receives call-detail and event lines over TCP from a telephone system and applies each one to an
 * OLE DB database of extensions. The constructor starts a TcpListener and a thread running
 * myStartingMethod. That thread serves one client at a time, builds CR LF terminated ASCII lines
 * byte by byte and hands each line to SchreibeInDB. SchreibeInDB sorts a line into a fixed-width
 * call record, an event record passed to Ereignisse, or a space-separated text message, and keeps
 * the parsed values in static fields that both methods share. It then loads TabelleNst, adds a row
 * for an unknown extension, books call costs into TabelleGsp or updates wake-up and room-state
 * columns, and writes the table back.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Data;

namespace DALNOREX
{
    class CDR_from_Intelligate
    {
        /// <summary>
        /// Maximum number of bytes collected for one line, counting the trailing CR; when the count
        /// reaches this, the partial line is discarded with a message.
        /// </summary>
        private const int BUFFER_LEN = 512;

        /// <summary>
        /// Thread running myStartingMethod; Stop aborts it.
        /// </summary>
        System.Threading.Thread myThread;
        /// <summary>
        /// Static, so the listener thread and Stop both act on the listener created by the most
        /// recent constructor call.
        /// </summary>
        static TcpListener server = null;
        /// <summary>
        /// Loop condition of both loops in myStartingMethod; Stop sets it to false, and the thread
        /// then closes the client and the listener.
        /// </summary>
        private static bool laeuft = true;
        /// <summary>
        /// True once AcceptTcpClient has returned a client; false makes the next inner-loop pass
        /// accept a new connection.
        /// </summary>
        private static bool Verbunden = false;

        // Werte die aus dem CDR String kommen
        private static int SType;      // Typ der Nachricht (0 = normales Telefonat); (41 = Weckruf Störung); (50 = Zimmerzustand)
        /// <summary>
        /// The date and time fields below are filled only from fixed-width call records and are
        /// read only when a call is booked in case 0 of SchreibeInDB.
        /// </summary>
        private static int jahr;        // Datum/Zeit des Ereignisses
        private static int monat;
        private static int Tag;
        private static int Stunde;
        private static int Minute;
        /// <summary>
        /// The TabelleNst lookup matches rows against this value, whichever branch set it last.
        /// </summary>
        private static int Nst;    // Nebenstelle 
        /// <summary>
        /// Units from columns 61–65 of a call record; when they are 0 they are derived from kosten
        /// before booking.
        /// </summary>
        private static int Einheiten;
        /// <summary>
        /// Cost parsed from the record; for a booked call it is replaced by the row's KostenPP
        /// times Einheiten before the insert.
        /// </summary>
        private static double kosten = 0;
        /// <summary>
        /// Duration text built as H:MM:SS from D_Stunde, D_Minute and D_Sekunde.
        /// </summary>
        private static string dauer;
        private static string Rufnummer;
        /// <summary>
        /// Written from the Gast and Eingecheckt columns; its final value decides whether the
        /// checked-out warning is logged.
        /// </summary>
        private static bool Gast = false;
        /// <summary>
        /// Payload for SType 41 (wake-up time text such as "07:30") or for SType 50 (a state digit
        /// "0" to "3").
        /// </summary>
        private static string was = "";
        /// <summary>
        /// Duration parts from columns 41–42, 44–45 and 47–48, parsed without Trim.
        /// </summary>
        private static int D_Stunde;
        private static int D_Minute;
        private static int D_Sekunde;

        /// <summary>
        /// Initialisiert einen TCP-Server der auf die CDRs von einer Intelligate Anlage lauscht
        /// </summary>
        /// <param name="Adresse">PC auf dem der Server laufen soll</param>
        /// <param name="PortNummer">Port auf dem der Listener antwortet</param>
        public CDR_from_Intelligate(string Adresse, int PortNummer)
        {
            // Only SocketException is caught here; IPAddress.Parse throws FormatException for an
            // unparsable address, and that exception reaches the caller.
            try
            {
                IPAddress ipAd = System.Net.IPAddress.Parse(Adresse);
                server = new TcpListener(ipAd, PortNummer);
                // Started before the thread, so server.Pending in myStartingMethod is valid from
                // the first poll.
                server.Start();
                myThread = new System.Threading.Thread(new System.Threading.ThreadStart(myStartingMethod));
                myThread.Start();
            }
            catch (SocketException se)
            {
                DALNOREX_Mainform.Meldung("SocketException:" + se.ToString(), true);
            }
        }

        ~CDR_from_Intelligate()
        {
        }

        public void Stop()
        {
            // Cleared first so that both loops end on their next check; any exception from
            // stopping the listener or aborting the thread is swallowed.
            laeuft = false;
            try
            {
                server.Stop();
                myThread.Abort();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads an event record split at form feed, CR and LF, and returns the SType it leaves
        /// behind: 41 for type 7, 50 for type 25 with a known room-state code, otherwise the value
        /// SchreibeInDB set before the call.
        /// </summary>
        private static int Ereignisse(string vonTel)
        {
            // The trailing CR kept by the line reader splits off into a last, empty field.
            string[] Teile = vonTel.Split('\f', '\r', '\n');
            int Typ = 0;

            // The event type is read from field 6 and its data from fields 7 and 8. A shorter line
            // throws inside the case, and the caller's outer catch reports and drops that record.
            if (Teile.Length > 3)
            {
                try
                {
                    // A non-numeric or missing field 6 becomes type 0, which only reaches the
                    // default message.
                    Typ = Convert.ToInt32(Teile[6]);
                }
                catch
                {
                    Typ = 0;
                }
                switch (Typ)
                {
                    // Type 7: field 7 is the extension and field 8 the wake-up time text, which
                    // case 41 of SchreibeInDB later cuts into hour and minute.
                    case 7:
                        try
                        {
                            Nst = Convert.ToInt32(Teile[7]);
                        }
                        catch
                        {
                            Nst = 0;
                        }
                        SType = 41;
                        was = Teile[8];
                        DALNOREX_Mainform.Meldung("Weckruf nicht beantwortet von Nst. " + Nst.ToString() + " um " + Teile[8], true);
                        break;

                    // Type 25 carries the state code in field 7 and the extension in field 8, the
                    // reverse order of type 7.
                    case 25:
                        // Zimmerzustandsmeldung
                        int Zimmerzustand;
                        int NstNr;
                        try
                        {
                            NstNr = Convert.ToInt32(Teile[8]);
                        }
                        catch
                        {
                            NstNr = 0;
                        }

                        try
                        {
                            // An unparsable code becomes -1, which matches only if one of ZiZu0 to
                            // ZiZu3 is configured as -1.
                            Zimmerzustand = Convert.ToInt32(Teile[7]);
                        }
                        catch
                        {
                            Zimmerzustand = -1;
                        }

                        // The configured codes ZiZu0 to ZiZu3 are tested in order and map to was
                        // "0" to "3"; if two codes are equal, the first one wins. Example: with
                        // ZiZu2 = 5, field 7 "5" gives was "2", which is later stored as
                        // "geprüft".
                        if (Zimmerzustand == DALNOREX_Mainform.Conf.ZiZu0)
                        {
                            SType = 50;
                            Nst = NstNr;
                            was = "0";
                        }
                        else if (Zimmerzustand == DALNOREX_Mainform.Conf.ZiZu1)
                        {
                            SType = 50;
                            Nst = NstNr;
                            was = "1";
                        }
                        else if (Zimmerzustand == DALNOREX_Mainform.Conf.ZiZu2)
                        {
                            SType = 50;
                            Nst = NstNr;
                            was = "2";
                        }
                        else if (Zimmerzustand == DALNOREX_Mainform.Conf.ZiZu3)
                        {
                            SType = 50;
                            Nst = NstNr;
                            was = "3";
                        }
                        else
                        {
                            // With no match, SType keeps the value from the caller, and Nst and
                            // was keep their previous values.
                            DALNOREX_Mainform.Meldung("CDR dieser Zimmerzustand Code(" + Zimmerzustand.ToString() + ") ist nicht gültig.", false);
                        }
                        break;

                    default:
                        DALNOREX_Mainform.Meldung("CDR dieses Ereignis(" + Typ.ToString() + ") wird nicht behandelt.!", false);

                        break;
                }
            }
            return (SType);
        }

        /// <summary>
        /// Schreibt die empfangenen Datensätze in die Datenbank
        /// </summary>
        /// <param name="vonTelAnl">Buchungsdatensatz von der Anlage</param>
        private static void SchreibeInDB(string vonTelAnl)
        {
            // Set when a call-record field falls back to a default, except units and cost; a set
            // flag drops the record before the database is opened.
            bool Fehler = false;
            try
            {
                // Installed UI culture, used only for its currency decimal separator.
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InstalledUICulture;

                DALNOREX_Mainform.Meldung(" " + vonTelAnl.Replace('\f', '\t'), false);

                // Reset so that each record counts as an ordinary call unless a branch below sets
                // 41 or 50.
                SType = 0;

                // A record starting with "1 " is an event record. Length > 0 does not make
                // Substring(0, 2) safe for a one-character line, but the outer catch reports that
                // case.
                if (vonTelAnl.Length > 0 && vonTelAnl.Substring(0, 2) == "1 ")
                {
                    SType = Ereignisse(vonTelAnl);
                }
                else if (vonTelAnl.Length > 0 && vonTelAnl.Substring(0, 1) == "\t") // <tab>
                {
                    // Every dot in the whole line is replaced before the fields are cut, so the
                    // cost text carries the installed culture's decimal separator.
                    vonTelAnl = vonTelAnl.Replace(".", ci.NumberFormat.CurrencyDecimalSeparator);
                    try
                    {
                        // Columns 1–12; on failure the 9999 fallback is never booked, because
                        // Fehler is set.
                        Nst = Convert.ToInt32(vonTelAnl.Substring(1, 12).Trim());
                    }
                    catch
                    {
                        Nst = 9999;
                        Fehler = true;
                        DALNOREX_Mainform.Meldung("CDR Fehler beim umwandeln der Nebenstelle. (int)", true);
                    }

                    try
                    {
                        // Columns 115–154; a line shorter than 155 characters throws here and
                        // marks the record faulty.
                        Rufnummer = vonTelAnl.Substring(115, 40).Trim();
                    }
                    catch
                    {
                        Rufnummer = "Fehler in Rufnummer";
                        Fehler = true;
                        DALNOREX_Mainform.Meldung("CDR Fehler beim zuweisen der RRufnummer. (string)", true);
                    }

                    try
                    {
                        // Units at 61–65 and cost at 50–59 fall back to 0 without setting Fehler,
                        // so a record without them still goes on to the database.
                        Einheiten = Convert.ToInt32(vonTelAnl.Substring(61, 5).Trim());
                    }
                    catch
                    {
                        Einheiten = 0;
                    }

                    try
                    {
                        kosten = Convert.ToDouble(vonTelAnl.Substring(50, 10).Trim());
                    }
                    catch
                    {
                        kosten = 0;
                    }

                    try
                    {
                        // Year, month and day sit at 28–29, 30–31 and 32–33, hour and minute at
                        // 35–36 and 38–39. Each fallback also sets Fehler, so fallback dates are
                        // never booked.
                        jahr = Convert.ToInt32(vonTelAnl.Substring(28, 2).Trim());
                    }
                    catch
                    {
                        jahr = 10;
                        Fehler = true;
                    }

                    try
                    {
                        monat = Convert.ToInt32(vonTelAnl.Substring(30, 2).Trim());
                    }
                    catch
                    {
                        monat = 9;
                        Fehler = true;
                    }

                    try
                    {
                        Tag = Convert.ToInt32(vonTelAnl.Substring(32, 2).Trim());
                    }
                    catch
                    {
                        Tag = 8;
                        Fehler = true;
                    }

                    try
                    {
                        Stunde = Convert.ToInt32(vonTelAnl.Substring(35, 2).Trim());
                    }
                    catch
                    {
                        Stunde = 7;
                        Fehler = true;
                    }

                    try
                    {
                        Minute = Convert.ToInt32(vonTelAnl.Substring(38, 2).Trim());
                    }
                    catch
                    {
                        Minute = 6;
                        Fehler = true;
                    }

                    try
                    {
                        D_Stunde = Convert.ToInt32(vonTelAnl.Substring(41, 2));
                    }
                    catch
                    {
                        D_Stunde = 0;
                        Fehler = true;
                        DALNOREX_Mainform.Meldung("CDR Fehler beim umwandeln der Dauer (Stunde -> (int))", true);
                    }
                    try
                    {
                        D_Minute = Convert.ToInt32(vonTelAnl.Substring(44, 2));
                    }
                    catch
                    {
                        D_Minute = 0;
                        Fehler = true;
                        DALNOREX_Mainform.Meldung("CDR Fehler beim umwandeln der Dauer (Minute -> (int))", true);
                    }
                    try
                    {
                        D_Sekunde = Convert.ToInt32(vonTelAnl.Substring(47, 2));
                    }
                    catch
                    {
                        D_Sekunde = 0;
                        Fehler = true;
                        DALNOREX_Mainform.Meldung("CDR Fehler beim umwandeln der Dauer (Sekunde -> (int))", true);
                    }

                    // Example: 0, 5 and 7 give "0:05:07"; "d1" leaves the hour unpadded.
                    dauer = D_Stunde.ToString("d1") + ":" + D_Minute.ToString("d2") + ":" + D_Sekunde.ToString("d2");
                }
                else if (vonTelAnl.Length > 0 && vonTelAnl.ToUpper().IndexOf("BENUTZERALARM") > 0)
                {
                    // The line is split on single spaces: token 3 is the state code and token 5
                    // the extension. Repeated spaces create empty tokens and shift these
                    // positions.
                    string[] Teile = vonTelAnl.Split(' ');
                    int zizu;
                    int nr;
                    try
                    {
                        nr = Convert.ToInt32(Teile[5]);
                    }
                    catch
                    {
                        nr = 0;
                    }

                    try
                    {
                        zizu = Convert.ToInt32(Teile[3]);
                    }
                    catch
                    {
                        zizu = -1;
                    }

                    if (zizu == DALNOREX_Mainform.Conf.ZiZu0)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "0";
                    }
                    else if (zizu == DALNOREX_Mainform.Conf.ZiZu1)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "1";
                    }
                    else if (zizu == DALNOREX_Mainform.Conf.ZiZu2)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "2";
                    }
                    else if (zizu == DALNOREX_Mainform.Conf.ZiZu3)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "3";
                    }
                    else
                    {
                        DALNOREX_Mainform.Meldung("CDR dieser Zimmerzustand Code(" + zizu.ToString() + ") ist nicht gültig.", false);
                    }
                }
                else if (vonTelAnl.Length > 0 && vonTelAnl.ToUpper().IndexOf("BENUTZER-EREIGNISMELDUNG") > 0)
                {
                    string[] Teile = vonTelAnl.Split(' ');
                    int zizu;
                    int nr;
                    try
                    {
                        nr = Convert.ToInt32(Teile[5]);
                    }
                    catch
                    {
                        nr = 0;
                    }

                    try
                    {
                        zizu = Convert.ToInt32(Teile[3]);
                    }
                    catch
                    {
                        zizu = -1;
                    }


                    if (zizu == DALNOREX_Mainform.Conf.ZiZu0)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "0";
                    }
                    else if (zizu == DALNOREX_Mainform.Conf.ZiZu1)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "1";
                    }
                    else if (zizu == DALNOREX_Mainform.Conf.ZiZu2)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "2";
                    }
                    else if (zizu == DALNOREX_Mainform.Conf.ZiZu3)
                    {
                        SType = 50;
                        Nst = nr;
                        was = "3";
                    }
                    else
                    {
                        DALNOREX_Mainform.Meldung("CDR dieser Zimmerzustand Code(" + zizu.ToString() + ") ist nicht gültig.", false);
                    }
                }
                else if (vonTelAnl.Length > 0 && vonTelAnl.ToUpper().IndexOf("WECKANRUF UNBEANTWORTET") > 0)
                {
                    // Token 5 is the extension and token 6 the wake-up time; a line with fewer
                    // than seven tokens throws at token 6, and the outer catch reports it.
                    string[] Teile = vonTelAnl.Split(' ');
                    try
                    {
                        Nst = Convert.ToInt32(Teile[5]);
                    }
                    catch
                    {
                        Nst = 0;
                    }
                    SType = 41;
                    was = Teile[6];
                    DALNOREX_Mainform.Meldung("Weckruf nicht beantwortet von Nst. " + Nst.ToString() + " um " + Teile[6], true);
                }
                else if (vonTelAnl.Length > 0 && vonTelAnl.ToUpper().IndexOf("ABGELAUFENE TERMINE") > 0)
                {
                    string[] Teile = vonTelAnl.Split(' ');
                    try
                    {
                        Nst = Convert.ToInt32(Teile[5]);
                    }
                    catch
                    {
                        Nst = 0;
                    }
                    SType = 41;
                    was = Teile[6];
                    DALNOREX_Mainform.Meldung("Weckruf nicht beantwortet von Nst. " + Nst.ToString() + " um " + Teile[6], true);
                }
                else
                {
                    // Unrecognized lines are logged and never reach the database.
                    DALNOREX_Mainform.Meldung("unbekannter Datensatz.",true);
                    return;
                }

                // Only the call-record branch sets Fehler.
                if(Fehler)
                {
                    DALNOREX_Mainform.Meldung("CDR Fehler beim zerlegen des Datensatzes.",true);                    
                    return;
                }

                // The whole of TabelleNst is loaded into a typed data set; the command builder
                // derives the commands that Update uses at the end.
                GDEOBIDataSet myDataSet = new GDEOBIDataSet();

                string strSelCmd = "SELECT * FROM TabelleNst";
                OleDbConnection myConn = new OleDbConnection();
                OleDbDataAdapter myAdapter = new OleDbDataAdapter(strSelCmd, myConn);
                OleDbCommandBuilder builder = new OleDbCommandBuilder(myAdapter);
                try
                {
                    myConn.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                    myConn.Open();
                    bool Gef = false;
                    myAdapter.Fill(myDataSet.TabelleNst);
                    int g;
                    // On a match the loop breaks with g at the matching row. Without a match g
                    // ends at the old row count, which is the index of the row appended below, so
                    // Rows[g] is the current extension in both cases. Example: 3 rows and no match
                    // give g = 3, the new fourth row.
                    for (g = 0; g < myDataSet.TabelleNst.Count; g++)
                    {
                        if (myDataSet.TabelleNst[g].Nst == Nst)
                        {
                            Gef = true;
                            Gast = myDataSet.TabelleNst[g].Gast;
                            break;
                        }
                    }
                    if (!Gef)
                    {
                        DateTime jetzt = DateTime.Now;
                        // A new extension gets defaults from the configuration, all three
                        // timestamps set to now, and Eingecheckt set to "False".
                        DataRow zeile = myDataSet.TabelleNst.NewRow();
                        zeile["Nst"] = Nst.ToString();
                        zeile["Name"] = DALNOREX_Mainform.Conf.DefName;
                        zeile["Kostenstelle"] = DALNOREX_Mainform.Conf.DefKst.ToString();
                        zeile["Gast"] = DALNOREX_Mainform.Conf.DefGast.ToString();
                        zeile["KostenPP"] = DALNOREX_Mainform.Conf.DefGebPP.ToString();
                        zeile["RufUntrdr"] = DALNOREX_Mainform.Conf.DefRu.ToString();
                        zeile["GesKosten"] = 0;
                        zeile["CheckIn"] = jetzt.ToString();
                        zeile["CheckOut"] = jetzt.ToString();
                        zeile["LastCheckOut"] = jetzt.ToString();
                        zeile["Eingecheckt"] = false.ToString();
                        myDataSet.TabelleNst.Rows.Add(zeile);
                        DALNOREX_Mainform.Meldung("Nst. " + Nst.ToString() + " hinzugefügt.", true);
                    }
                    // das Aktuelle Zimmer
                    DataRow rw = myDataSet.TabelleNst.Rows[g];
                    bool istGast = false;
                    try
                    {
                        // Convert.ToBoolean accepts "True" or "False" in any letter case; any
                        // other text throws and counts as not a guest.
                        istGast = Convert.ToBoolean(rw["Gast"].ToString());
                    }
                    catch
                    {
                        istGast = false;
                    }
                    // Replacing SType with a value that no case handles skips every booking and
                    // state change for guest rooms when Conf.FIAS is set; Update still saves a
                    // newly added row.
                    if (istGast && DALNOREX_Mainform.Conf.FIAS)
                    {
                        SType = 999;        // Wenn FIAS bei einem Gast zu diesem Zimmer --> false
                    }

                    switch (SType)
                    {
                        case 0:
                            double kostenPP = 0;
                            try
                            {
                                // Each row value that fails to convert keeps its 0 default.
                                kostenPP = Convert.ToDouble(rw["KostenPP"].ToString());
                            }
                            catch
                            {
                            }
                            double gesKosten = 0;
                            try
                            {
                                gesKosten = Convert.ToDouble(rw["GesKosten"].ToString());
                            }
                            catch
                            {
                            }

                            int gesEinheiten = 0;

                            try
                            {
                                gesEinheiten = Convert.ToInt32(rw["Einheiten"].ToString());
                            }
                            catch
                            {
                            }

                            // Missing units are derived from the cost, and Convert.ToInt32 rounds
                            // to the nearest integer with halves going to even. Cost 1.20 at
                            // Conf.KostenPP 0.20 gives 6 units; 0.50 at 0.20 gives 2.5, which
                            // rounds to 2.
                            if (Einheiten == 0)
                            {
                                Einheiten = Convert.ToInt32(kosten / DALNOREX_Mainform.Conf.KostenPP);
                            }
                            // The booked cost uses the row's KostenPP, not the cost in the record.
                            // Example: 6 units at a row price of 0.25 add 1.50 to GesKosten and
                            // are inserted formatted as 0.00.
                            gesKosten = gesKosten + kostenPP * Einheiten;

                            // With zero units nothing is booked, and the row totals stay
                            // unchanged.
                            if (Einheiten > 0)
                            {
                                kosten = kostenPP * Einheiten;
                                rw["GesKosten"] = gesKosten;
                                rw["Einheiten"] = (gesEinheiten + Einheiten).ToString();
                                // The record carries a two-digit year, so 24 gives 2024.
                                DateTime Wann = new DateTime(2000 + jahr, monat, Tag, Stunde, Minute,0);
                                // Rufnummer is passed as the positional ? parameter, because OleDb
                                // binds parameters by order and not by the name given. Wann and
                                // kosten are formatted with the current culture, and Typ is 0 for
                                // calls.
                                string cmdstr = "INSERT INTO TabelleGsp (Nst, Wann, Dauer, Rufnummer, Kosten,Typ) VALUES (" + Nst + ",'" + Wann + "','" + dauer + " ',?,'" + kosten.ToString("0.00") + "',0)";
                                OleDbCommand cmd = new OleDbCommand(cmdstr, myConn);
                                cmd.Parameters.AddWithValue("@Rufnummer", Rufnummer);
                                // Runs on the same open connection before Update writes the
                                // TabelleNst changes below.
                                cmd.ExecuteNonQuery();      // Buchung erstellen

                                try
                                {
                                    Gast = Convert.ToBoolean(rw["Gast"].ToString());
                                }
                                catch
                                {
                                    Gast = false;
                                }
                                // A guest room that is not checked in still gets the booking; the
                                // case is only logged.
                                if (Gast)
                                {
                                    try
                                    {
                                        Gast = Convert.ToBoolean(rw["Eingecheckt"].ToString());
                                    }
                                    catch
                                    {
                                        Gast = false;
                                    }

                                    if (!Gast)
                                    {
                                        DALNOREX_Mainform.Meldung("bei ausgecheckter Nst. " + Nst.ToString() + " sind Kosten angefallen.", false);
                                    }
                                }
                            }
                            break;

                        // was is expected as "HH:MM", with the hour at characters 0–1 and the
                        // minute at 3–4; each part stays 0 if it cannot be parsed.
                        case 41:
                            int wStunde = 0;
                            int wMinute = 0;
                            // The status shown in the messages is fixed at 2.
                            int wstat = 2;

                            try
                            {
                                wStunde = Convert.ToInt32(was.Substring(0, 2));
                            }
                            catch
                            {
                            }
                            try
                            {
                                wMinute = Convert.ToInt32(was.Substring(3, 2));
                            }
                            catch
                            {
                            }

                            // January 1 of year 1 carries only the time; Weckzeit stores the full
                            // ToString text of this value.
                            DateTime wruf = new DateTime(1, 1, 1, wStunde, wMinute, 0);
                            rw["Weckzeit"] = wruf.ToString();
                            rw["WR_Meldung"] = "Weckruf Störung (Status = " + wstat.ToString() + ") " + wruf.ToString("HH:mm");
                            rw["W_Aktuell"] = false.ToString();
                            if (DALNOREX_Mainform.Conf.WeckRufDatenAnz)
                            {
                                DALNOREX_Mainform.Meldung("Weckruf Störung (Status = " + wstat.ToString() + ") " + wruf.ToString("HH:mm"), false);
                            }
                            break;
                        case 50:
                            // zustand starts at 3, so a was value that cannot be parsed is stored as
                            // "nicht OK".
                            int zustand = 3;
                            try
                            {
                                zustand = Convert.ToInt32(was);
                            }
                            catch
                            {
                            }
                            // Values outside 0–3 match no case and leave ZiZustand unchanged.
                            switch (zustand)
                            {
                                case 0:
                                    rw["ZiZustand"] = "gereinigt";
                                    break;
                                case 1:
                                    rw["ZiZustand"] = "n. gereinigt";
                                    break;
                                case 2:
                                    rw["ZiZustand"] = "geprüft";
                                    break;
                                case 3:
                                    rw["ZiZustand"] = "nicht OK";
                                    break;
                            }
                            break;
                    }
                    // Writes added and modified rows back through the commands from the builder.
                    myAdapter.Update(myDataSet.TabelleNst);
                }
                catch (Exception ex)
                {
                    // Database errors are shown in a modal message box on the listener thread, and
                    // reading input waits until the box is closed.
                    System.Windows.Forms.MessageBox.Show(ex.ToString(), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                }
                finally // Ich MUSS die DB immer schließen.
                {
                    // Runs whether Update succeeded or failed.
                    myConn.Close();
                }
            }
            catch (Exception e)
            {
                // Parsing errors outside the database block end here, such as an index past the
                // end of a short line.
                DALNOREX_Mainform.Meldung("CDR 1" + e.ToString(), true);
            }
        }   // Ende - SchreibeindeDB

        /// <summary>
        /// Waits for a first connection request, then stays in the inner loop accepting, replacing
        /// and reading clients until laeuft is cleared.
        /// </summary>
        private static void myStartingMethod()	// MyClass.Listen
        {
            // habe einen Client der gerade Verbunden ist kann sein das ein
            TcpClient tclient = null;		    // Neuer kommt, alten rausschmeisse und neue Verbindung hat
            NetworkStream nstream = null;		// das eigentliche Socket - er Verbindungsweg
            // Byte count returned by the last Read, 0 or 1.
            int BytesInBuffer = 0;			    // wieviele Zeichen sind im Datenpuffer?
            byte[] bytedata = new byte[BUFFER_LEN]; // Datenpuffer
            string vonTel = null;
            // bzk is the write position in bytedata and the length of the current line; vorher is
            // the previous byte, used to require a CR before each LF.
            int bzk = 0;
            byte vorher = 0;
            while (laeuft)
            {           // damit kann man das Programm im Debug besser anhalten!!
                try
                {
                    // Polls every 20 ms instead of blocking in Accept, so a cleared laeuft is
                    // noticed.
                    if (!server.Pending())
                    {     // bis dieser Server eine Anfrage hat, gib der CPU Zeit
                        System.Threading.Thread.Sleep(20);
                        continue;
                    }
                    // Once entered, this loop ends only when laeuft is cleared; its inner catch
                    // keeps it running after errors.
                    while (laeuft)
                    {  //Solange noch Datenbereich vorhanden ist	
                        try
                        {
                            // Only one client is served at a time. A pending request while
                            // connected closes the current client, the next pass accepts the new
                            // one, and any partial line is dropped.
                            if (server.Pending() && Verbunden)     // Wenn ein neuer Client anfrägt obwohl
                            {   // noch ein alter da ist - raus mit dem alten
                                if (tclient != null)
                                {
                                    tclient.Close();
                                }
                                Verbunden = false;
                                System.Threading.Thread.Sleep(1);
                            }

                            if (!Verbunden)						// Verbindungsaufbau
                            {
                                // Blocks until the pending request is accepted.
                                tclient = server.AcceptTcpClient();//als Server antworten
                                Verbunden = true;					// Status
                                // A new connection starts with an empty line and an empty buffer.
                                vonTel = null;
                                bzk = 0;
                                vorher = 0;
                                nstream = tclient.GetStream();	// Hole den Stream
                            }
                            else
                            {									// Empfang 
                                if (nstream.DataAvailable)		// Wenn Daten daliegen
                                {
                                    // Keeps the write index inside the buffer; the length check
                                    // below already resets it at BUFFER_LEN.
                                    bzk = bzk % bytedata.Length;
                                    // Reads one byte per call, so line ends are found byte by
                                    // byte.
                                    BytesInBuffer = nstream.Read(bytedata, bzk, 1);	// lese vom TCP-Client in den bytedata-Puffer
                                    if (BytesInBuffer > 0)
                                    {			// Es konnte wirlich was gelesen werden
                                        // An LF (10) after a CR (13) ends a line, and the CR stays
                                        // in the text passed on. Example: bytes 'A', 'B', 13, 10
                                        // give "AB\r".
                                        if (bytedata[bzk] == 10)
                                        {
                                            if (vorher == 13)
                                            {
                                                vonTel = ASCIIEncoding.ASCII.GetString(bytedata, 0, bzk);
                                                // vorher stays 13 after a line, so an LF right after
                                                // a CR LF yields an empty line, which is skipped
                                                // here.
                                                if (vonTel.Length > 0)
                                                {
                                                    SchreibeInDB(vonTel);
                                                }

                                                vonTel = null;
                                                bzk = 0;		// ganzen String gelesen
                                            }
                                            else
                                            {
                                                // An LF without a preceding CR discards the
                                                // collected bytes.
                                                DALNOREX_Mainform.Meldung("CDR Satzformat falsch.", true);
                                                bzk = 0;
                                                vorher = 0;
                                            }
                                        }
                                        else
                                        {
                                            vorher = bytedata[bzk];
                                            bzk++;
                                            if (bzk >= BUFFER_LEN)
                                            {
                                                // The partial line is dropped, and collection
                                                // restarts at the start of the buffer.
                                                DALNOREX_Mainform.Meldung("CDR empfangener String ist zu lange.!", true);
                                                bzk = 0;
                                            }
                                        }
                                    }
                                }   // is Data available

                                // This sleep follows every pass, including each one-byte read, so
                                // a line of n bytes takes at least n × 10 ms to collect: about 2 s
                                // for 200 bytes.
                                System.Threading.Thread.Sleep(10);// gib der CPU Zeit!!
                            }
                        }
                        catch (Exception aa)
                        {
                            DALNOREX_Mainform.Meldung("CDR 3" + aa.ToString(), true);
                        }
                    }       // while (laeuft)

                }
                catch (Exception ab)
                {
                    // Errors outside the inner loop, such as from Pending, pause for 2 s before
                    // the outer loop retries.
                    DALNOREX_Mainform.Meldung("CDR 4" + ab.ToString(), true);
                    System.Threading.Thread.Sleep(2000); // 2 Sekunden warten
                }
            }           // ende - while

            // Runs after laeuft is cleared and closes the last client and the listener.
            try
            {
                if (tclient != null)
                {
                    tclient.Close();
                }
                if (server != null)
                {
                    server.Stop();
                }
            }
            catch (Exception a)
            {
                DALNOREX_Mainform.Meldung("CDR 2" + a.ToString(), true);
            }
        }           // myStartingMethod
    }           // Class CDR_from_Intelligate
}
