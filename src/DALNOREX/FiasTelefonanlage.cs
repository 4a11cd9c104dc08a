/*
 * Moves hotel jobs between an OLE DB database and the phone system in both directions.
 * DatenZuSenden reads the first row of TabAuftraege, dispatches it by its Typ code to the bridge
 * object held on DALNOREX_Mainform, and then deletes that row by ID on a second connection.
 * Alle100ms runs that poll, but only while the main form reports the phone link as OK. PflegeDaten
 * handles the other direction: it takes a record from the switch for one extension, loads
 * TabelleNst, adds a default row if the extension is unknown, updates wake-up, room-state or
 * call-charge columns, and writes all changes back in one adapter update. The fields DataID and
 * datenDa carry the job's ID and found-flag from the read phase to the delete phase of one poll.
 */
using System;

namespace DALNOREX
{
	/// <summary>
	/// Keeps no open connection between calls; each method opens and closes its own connection,
	/// using the connection string from the main form's configuration.
	/// </summary>
	class FiasTelefonanlage
	{
        #region Daten
        /// <summary>
        /// ID of the job row read in the current poll, kept so the delete that runs after the
        /// reader's connection is closed knows which row to remove.
        /// </summary>
        int DataID;
        /// <summary>
        /// True once a job row has been read; it decides whether the delete runs and is the poll's
        /// return value.
        /// </summary>
        bool datenDa = false;
        #endregion

		/// <summary>
		/// Nothing to set up; both fields start at their defaults and are reset at each poll.
		/// </summary>
		public FiasTelefonanlage()
         {
        }



        /// <summary>
        /// Handles at most one job per call, so further rows wait for later polls. Returns true
        /// whenever a row was read, even if its fields failed to convert or its type is unknown.
        /// Returns false when the table is empty or opening or reading failed.
        /// </summary>
        private bool DatenZuSenden()
        {   
            // Reset first, so an empty or failed poll does not delete anything using the DataID
            // left over from an earlier call.
            datenDa = false;
            
            //die Datenbank wir bei jedem "Mausklick" überprüft, ob etwas zum senden vorhanden ist.
            // die älteste Anfrage wird zurückgegeben. Eine doppelte Anweisung ist auch möglich, das kann aber zu
            // einem fehler führen.

            System.Data.OleDb.OleDbConnection cn = new System.Data.OleDb.OleDbConnection();
            string sqlStr = @"SELECT * FROM TabAuftraege";
            System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand(sqlStr, cn);
            try
            {
                System.Data.OleDb.OleDbDataReader reader;
                // The connection string is set inside the try, so an invalid configuration ends in
                // the outer catch and its message instead of escaping the method.
                cn.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;

                // abfrage der Datenbank
                cn.Open();
                reader = cmd.ExecuteReader();

                // noch keine Aufträge vorhanden (keine Zeilen)
                if (!reader.HasRows)
                {
                    cn.Close();
                    // Returning here skips the delete; the finally block still runs, and a second
                    // Close on a closed connection does nothing.
                    return false;
                }

                // hier werden die einzelnen Spalten der Ersten zeile ausgelesen
                if (reader.Read()  )
                {
                    // Set before the remaining fields are parsed. Once ID is read, the row is
                    // deleted afterwards even if a later field fails to convert, so a malformed
                    // job is not read again at every poll.
                    datenDa = true;

                    // This inner catch silently swallows conversion and dispatch errors. As a
                    // result, the outer error message appears only for connection, query or reader
                    // failures.
                    try{
                        // einlesen des datensatzes
                        DataID = Convert.ToInt32(reader["ID"].ToString());
                        // Typ selects the action in the switch below; Nst is the extension number
                        // passed to every bridge call.
                        int Was = Convert.ToInt32(reader["Typ"].ToString());
                        int	Nst = Convert.ToInt32(reader["Nst"].ToString());
                        string Gastname = reader["Gastname"].ToString();
                        // W_Zeit must parse as a date for every job type, not only wake-up jobs;
                        // an empty or unparsable value throws into the silent catch, so the row is
                        // deleted without being dispatched.
                        DateTime W_Zeitpunkt = Convert.ToDateTime(reader["W_Zeit"].ToString());
                        string Para_1 = reader["Para_1"].ToString();
                        string Para_2 = reader["Para_2"].ToString();
                        string Para_3 = reader["Para_3"].ToString();
                        string Para_4 = reader["Para_4"].ToString();
                        // Shared running counter on the main form, advanced once per job read and
                        // kept in 0..999: 999 becomes 1000, and the modulo turns that into 0.
                        DALNOREX_Mainform.LaufendeNr++;
                        DALNOREX_Mainform.LaufendeNr %= 1000;
                        try{
                            if (Para_1.Length > 0) Convert.ToInt32(Para_1);
                        }catch{}

                        switch (Was)
                        {
                            // Type 60 checks the extension out.
                            case 60:
                                DALNOREX_Mainform.myCilVonNach.CheckOut(Nst);
                                break;
                            case 61:
                                // An empty guest name is replaced with "Zimmer", so the bridge
                                // always receives a non-empty name.
                                if (Gastname == "") Gastname = "Zimmer";
                                int pers = 0;
                                try
                                {
                                    // Para_2 carries the person count; an empty, non-numeric or
                                    // out-of-Int16-range value gives 0, while "2" gives 2.
                                    pers = Convert.ToInt16(Para_2);
                                }
                                catch
                                {
                                    pers = 0;
                                }
                                // Check-in and check-out times are both passed as the current
                                // moment; the other literal arguments are the same for every
                                // check-in job.
                                DALNOREX_Mainform.myCilVonNach.CheckIn(Nst, 0, false, System.DateTime.Now, System.DateTime.Now , Gastname, pers, 1);
                                break;
                            case 62:
                                if (Gastname == "") Gastname = "Zimmer";
                                // Same argument shape as check-in, but the person count is always
                                // 0 here.
                                DALNOREX_Mainform.myCilVonNach.DataChange(Nst, 0, false, System.DateTime.Now, System.DateTime.Now , Gastname, 0, 1);
                                break;
                            case 63:
                                DALNOREX_Mainform.myCilVonNach.SetMessage(Nst);
                                break;
                            case 64:
                                DALNOREX_Mainform.myCilVonNach.LoescheMessage(Nst);
                                break;
                            case 65:
                               // Only type 65 uses the parsed wake-up time.
                               DALNOREX_Mainform.myCilVonNach.SetWeckruf(Nst, W_Zeitpunkt);
                                break;
                            case 66:
                               DALNOREX_Mainform.myCilVonNach.LoescheWeckruf(Nst);
                                break;

                            // Unknown type codes do nothing, but the row is still deleted, because
                            // datenDa is already true.
                            default:
                                break;
                        };

                    }
                    catch{}
                }
            }
            catch
            {
                // Reached only for failures before the row was read, so datenDa is still false and
                // no delete follows.
                DALNOREX_Mainform.Meldung("Fehler beim lesen der Auftragsdatei", true);
            }
            finally
            {
                // Runs on every path, including the early return for an empty table.
                cn.Close();
                                
            }

            // The delete uses a second connection because the first one is closed by now.
            if (datenDa)
            {
                // DataID is an int, so only digits are appended; "DELETE * FROM" is Access/Jet SQL
                // syntax.
                string sqlStr2 = @"DELETE * FROM TabAuftraege WHERE ID = " + DataID;
                System.Data.OleDb.OleDbConnection cn2 = new System.Data.OleDb.OleDbConnection();
                System.Data.OleDb.OleDbCommand cmd2 = new System.Data.OleDb.OleDbCommand(sqlStr2, cn2);
                try
                {
                    cn2.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                    cn2.Open();
                    cmd2.ExecuteNonQuery();
                }
                catch
                {
                    // If the delete fails, the row stays in the table and can be read and
                    // dispatched again by a later poll.
                    DALNOREX_Mainform.Meldung("Fehler beim löschen der Auftragsdatei", true);
                }
                finally
                {
                    cn2.Close();
                }
            }
            // Still true when the delete failed, because the job itself was read.
            return datenDa;
        }


        /// <summary>
        /// was is a two-letter record kind (WA, WR, WC, RE or PS) and Antwort is its payload. Any
        /// other kind only makes sure a row exists for Nst and saves it. Apart from the PS branch,
        /// every failure goes to the outer catch, which skips the final Update.
        /// </summary>
        public void PflegeDaten(int Nst, string was, string Antwort)
        {
            // einlesen der Datei "TabelleNst"
            GDEOBIDataSet GDEOBIDataSet = new GDEOBIDataSet();

            // ADO.NET connection and data adapter for Microsoft Access
            string sqlStrNst = @"SELECT * FROM TabelleNst";
            System.Data.OleDb.OleDbConnection TabelleNstconnection = new System.Data.OleDb.OleDbConnection();
            // The command builder derives INSERT, UPDATE and DELETE from this SELECT; as usual for
            // OleDbCommandBuilder, updates need TabelleNst to have a primary key.
            System.Data.OleDb.OleDbDataAdapter TabelleNstDataAdapter = new System.Data.OleDb.OleDbDataAdapter(sqlStrNst, TabelleNstconnection);

            // generate commands for SELECT, INSERT, UPDATE, and DELETE
            System.Data.OleDb.OleDbCommandBuilder TabelleNstCommandBuilder = new System.Data.OleDb.OleDbCommandBuilder(TabelleNstDataAdapter);

            try
            {
                // set connection string
                TabelleNstconnection.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;

                // open data source
                TabelleNstconnection.Open();
                // Fill appends rows, so the typed table is emptied first.
                GDEOBIDataSet.TabelleNst.Clear();

                System.Data.DataRow dr;
                bool nstVorhanden = false;

                // Datentabelle mit allein benötigten Datensätzen füllen, die aus der Datenbank gelesen werden 
                TabelleNstDataAdapter.Fill(GDEOBIDataSet.TabelleNst);
                // After the loop NstIndex points at the matching row or, when none matched, equals
                // Count. That is exactly the index the new row gets when it is added below.
                Int32 NstIndex = 0;
                for (; NstIndex < GDEOBIDataSet.TabelleNst.Count; NstIndex++)
                {
                    // Linear search on the typed Nst column; the first match wins.
                    if (GDEOBIDataSet.TabelleNst[NstIndex].Nst == Nst)
                    {
                        //Nebenstelle existiert schon
                        nstVorhanden = true;
                        break;
                    }
                }
                // wenn zimmer noch nicht vorhaden ist, dann muss ein neuer Datensatz erzeugt werden
                if (!nstVorhanden)
                {
                    // One timestamp is used for all three date columns, so they hold identical
                    // values.
                    DateTime now = DateTime.Now;
                    
                    //Neuen Satz in Datenbank schreiben
                    dr = GDEOBIDataSet.TabelleNst.NewRow();
                    dr["Nst"] = Nst.ToString();
                    dr["Name"] = DALNOREX_Mainform.Conf.DefName;
                    dr["Kostenstelle"] = DALNOREX_Mainform.Conf.DefKst.ToString();
                    dr["Gast"] = DALNOREX_Mainform.Conf.DefGast.ToString();
                    dr["KostenPP"] = DALNOREX_Mainform.Conf.DefGebPP.ToString();
                    dr["RufUntrdr"] = DALNOREX_Mainform.Conf.DefRu.ToString();
                    // A new extension starts with no accumulated charges, so PS records add to
                    // zero.
                    dr["GesKosten"] = 0;

                    // im normalfall das aktuelle datum (nur bei einem gast macht das sinn)
                    dr["CheckIn"] = now.ToString();
                    dr["CheckOut"] = now.ToString();
                    dr["LastCheckOut"] = now.ToString();
                    dr["Eingecheckt"] = false.ToString();

                    // The new row gets index Count-before-add, which is the value NstIndex already
                    // holds after the search.
                    GDEOBIDataSet.TabelleNst.Rows.Add(dr);
                    DALNOREX_Mainform.Meldung("Nst. " + Nst.ToString() + " hinzugefügt.", true);

                }

                // Every branch below relies on NstIndex pointing at this extension's row.
                if ("WA" == was)
                {
                    // WA is the answer to a wake-up call. WeckZeit becomes the current time and
                    // W_Aktuell is cleared whatever the answer; only "OK" and "NR" also produce a
                    // message.
                    dr = GDEOBIDataSet.TabelleNst.Rows[NstIndex];
                    dr["WeckZeit"] = System.DateTime.Now.ToString();
                    if (Antwort == "OK")
                        DALNOREX_Mainform.Meldung("Weckruf angenommen von Nst. " + Nst.ToString(), DALNOREX_Mainform.Conf.WeckRufDatenAnz);
                    else if (Antwort == "NR")
                        DALNOREX_Mainform.Meldung("Weckruf nicht angenommen von Nst. " + Nst.ToString(), DALNOREX_Mainform.Conf.WeckRufDatenAnz);
                    dr["W_Aktuell"] = false.ToString();

                }
                else if ("WR" == was)
                {
                    dr = GDEOBIDataSet.TabelleNst.Rows[NstIndex];
                    // Turns "hhmmss" into "hh:mm:ss": "063000" becomes "0630:00" and then
                    // "06:30:00". Inserting at 4 first keeps position 2 valid. A payload shorter
                    // than four characters throws into the outer catch, and nothing is saved.
                    Antwort = Antwort.Insert(4, ":");
                    Antwort = Antwort.Insert(2, ":");
                    dr["WeckZeit"] = Antwort;
                    DALNOREX_Mainform.Meldung("Weckruf gesetzt von Nst. " + Nst.ToString() + " für " + Antwort, DALNOREX_Mainform.Conf.WeckRufDatenAnz);
                    dr["W_Aktuell"] = true.ToString();

                }
                else if ("WC" == was)
                {
                    // WC mirrors WR: it stores the same formatted time but clears W_Aktuell
                    // instead of setting it.
                    dr = GDEOBIDataSet.TabelleNst.Rows[NstIndex];
                    Antwort = Antwort.Insert(4, ":");
                    Antwort = Antwort.Insert(2, ":");
                    dr["WeckZeit"] = Antwort;
                    DALNOREX_Mainform.Meldung("Weckruf gelöscht von Nst. " + Nst.ToString() + " für " + Antwort, DALNOREX_Mainform.Conf.WeckRufDatenAnz);
                    dr["W_Aktuell"] = false.ToString();

                }
                else if ("RE" == was)
                {
                    Int32 Zustand;
                    try
                    {
                        // A non-numeric payload returns early without calling Update, so a row
                        // just added for a new extension is not saved either; the finally block
                        // still closes the connection.
                        Zustand = Convert.ToInt32(Antwort);
                    }
                    catch
                    {
                        DALNOREX_Mainform.Meldung(" dieser Datensatz wird nicht behandelt. -> " + was, true);
                        return;
                    }
                    dr = GDEOBIDataSet.TabelleNst.Rows[NstIndex];

                    // The code is compared with the four configured codes in order, and the first
                    // match sets the text. An unknown code leaves ZiZustand unchanged with a
                    // warning, and the status message below is shown in every case.
                    if (DALNOREX_Mainform.Conf.ZiZu0 == Zustand)
                        dr["ZiZustand"] = "gereinigt";
                    else if (DALNOREX_Mainform.Conf.ZiZu1 == Zustand)
                        dr["ZiZustand"] = "n. gereinigt";
                    else if (DALNOREX_Mainform.Conf.ZiZu2 == Zustand)
                        dr["ZiZustand"] = "geprüft";
                    else if (DALNOREX_Mainform.Conf.ZiZu3 == Zustand)
                        dr["ZiZustand"] = "nicht OK";
                    else
                        DALNOREX_Mainform.Meldung("FIAS dieser Zimmerzustand Code(" + Antwort + ") ist nicht gültig.", false);
                    DALNOREX_Mainform.Meldung("Zimmerzustand von Nst. " + Nst.ToString() + " ist " + Antwort, false);
                }
                else if ("PS" == was)
                {
                    // PS is a fixed-column call record. Year, month and day are at 7, 9 and 11,
                    // hour and minute at 14 and 16, duration at 24–28, units at 30–33, dialled
                    // number at 40–59, account code at 63–66 and cost at 91–101.
                    string ZeileGefunden = Antwort;
                    DALNOREX_Mainform.Meldung(ZeileGefunden, false);   // zeige telefonada

                    Int32 temp = 0;
                    Int32 Einheiten = 0;
                    Int32 AccountCode = 0;
                    Double Kosten = 0;
                    bool isGast = false;

                    try
                    {
                        try
                        {
                            // Each field has its own try, so one bad field reports an error, falls
                            // back to a default, and parsing continues.
                            temp = Convert.ToInt32(ZeileGefunden.Substring(0,2));
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Satztyp.", true);
                        }

                        try
                        {
                            temp = Convert.ToInt32(ZeileGefunden.Substring(3,3));
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Satznummer", true);
                        }

                        int jahr;
                        try
                        {
                            jahr = Convert.ToInt32(ZeileGefunden.Substring(7,2));
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Jahr", true);
                            // The fallbacks 1/1/1 and 0:00 keep the later DateTime valid. A number
                            // that parses but is out of range, such as month 13, still makes the
                            // constructor throw into this branch's catch.
                            jahr = 1;
                        }

                        int monat;
                        try
                        {
                            monat = Convert.ToInt32(ZeileGefunden.Substring(9,2));
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Monat", true);
                            monat = 1;
                        }

                        int tag;
                        try
                        {
                            tag = Convert.ToInt32(ZeileGefunden.Substring(11,2));
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Tag", true);
                            tag = 1;
                        }

                        int stunde;
                        try
                        {
                            stunde = Convert.ToInt32(ZeileGefunden.Substring(14,2));
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Stunde", true);
                            stunde = 0;
                        }

                        int minute;
                        try
                        {
                            minute = Convert.ToInt32(ZeileGefunden.Substring(16,2));
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Tag", true);
                            minute = 0;
                        }

                        try
                        {
                            Einheiten = Convert.ToInt32(ZeileGefunden.Substring(30,4));
                        }
                        catch
                        {
                            Einheiten = 0;
                        }
                        string Dauer;
                        try
                        {
                            // One digit for hours, then two each for minutes and seconds: "1",
                            // "02" and "30" give "1:02:30".
                            Dauer = ZeileGefunden.Substring(24,1) + ":" + ZeileGefunden.Substring(25,2) + ":" + ZeileGefunden.Substring(27,2);
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Gesp.Dauer", true);
                            Dauer = "00000";
                        }


                        string Rufnummer;
                        try
                        {
                            Rufnummer = ZeileGefunden.Substring(40,20);
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Fehler beim umwandeln Rufnummer", true);
                            Rufnummer = "????";
                        }

                        String wert;
                        // This Substring is outside any inner try, so a record shorter than 102
                        // characters ends the branch in the error box and books no charge. The dot
                        // is swapped for a comma so the value parses under a culture with a
                        // decimal comma: "0000001.20" gives 1.2 there.
                        wert = ZeileGefunden.Substring(91,11).Replace(".", ",");
                        try
                        {
                            Kosten = Convert.ToDouble(wert);
                        }
                        catch
                        {
                            Kosten = 0;
                        }
                        try
                        {
                            AccountCode = Convert.ToInt32(ZeileGefunden.Substring(63,4));
                        }
                        catch
                        {
                            AccountCode = 0;
                        }

                        // Charges go to the calling extension's row unless account forwarding
                        // below switches dr to another row.
                        dr = GDEOBIDataSet.TabelleNst.Rows[NstIndex];

                        // weiterleiten von Gebühren
                        if ((AccountCode > 0) && (DALNOREX_Mainform.Conf.Ktrasf > 0))
                        {
                            bool AccountVorhanden = false;
                            // NstIndex is reused for this search and no longer points at the
                            // calling extension afterwards.
                            NstIndex = 0;
                            for (; NstIndex < GDEOBIDataSet.TabelleNst.Count; NstIndex++)
                            {
                                if (GDEOBIDataSet.TabelleNst[NstIndex].Nst == AccountCode)
                                {
                                    //Nebenstelle existiert schon
                                    AccountVorhanden = true;
                                    break;
                                }
                            }
                            if (AccountVorhanden)
                            {
                                if ((DALNOREX_Mainform.Conf.Ktrasf > 1) || (!isGast))
                                {
                                    dr = GDEOBIDataSet.TabelleNst.Rows[NstIndex];
                                    Rufnummer = "(" + Nst.ToString() + ")" + Rufnummer;
                                    Nst = AccountCode;
                                }
                            }
                            else
                                DALNOREX_Mainform.Meldung("Nst." + Nst.ToString() + " Fehler! Account Code = " + AccountCode.ToString(), true);
                        }
                        Double KostenPP;
                        try
                        {
                            // Per-unit price of the row being charged; an unparsable value gives
                            // 0, and the booked charge is then 0.
                            KostenPP = Convert.ToDouble(dr["KostenPP"].ToString());
                        }
                        catch
                        {
                            KostenPP = 0;
                        }
                        Double GesKosten;
                        try
                        {
                            GesKosten = Convert.ToDouble(dr["GesKosten"].ToString());
                        }
                        catch
                        {
                            GesKosten = 0;
                        }

                        int GesEinheiten;
                        try
                        {
                            GesEinheiten = Convert.ToInt32(dr["Einheiten"].ToString());
                        }
                        catch
                        {
                            GesEinheiten = 0;
                        }

                        // When the switch sends no unit count, units are derived from the cost,
                        // e.g. 1.20 / KostenPP 0.20 = 6. Convert.ToInt32 rounds halves to even.
                        // Either way the running total grows by units times the per-unit price
                        // of the row.
                        if (Einheiten == 0)
                            Einheiten = Convert.ToInt32(Kosten / DALNOREX_Mainform.Conf.KostenPP);
                        // Worked example: GesKosten 3.00 with KostenPP 0.20 and 6 units gives
                        // 4.20. If the configured price is 0 while units must be derived, the
                        // division is not finite, and Convert.ToInt32 throws into this branch's
                        // catch.
                        GesKosten = GesKosten + KostenPP * Einheiten;
                        if (Einheiten > 0)
                        {
                            // The logged cost is recalculated at this row's price, replacing the
                            // amount sent by the switch.
                            Kosten = KostenPP * Einheiten;
                            dr["GesKosten"] = GesKosten;
                            dr["Einheiten"] = (GesEinheiten + Einheiten).ToString();



                            //Gesprächsübersicht
                            // The record carries a two-digit year, e.g. 26 for 2026.
                            DateTime wann = new DateTime(2000 + jahr, monat, tag, stunde, minute, 0);

                            // OLE DB binds ? placeholders by position and ignores the parameter
                            // names, so the AddWithValue order must match the column list. The log
                            // row is inserted at once on the adapter's open connection, before the
                            // table Update runs.
                            string sqlStr = @"INSERT INTO TabelleGsp (Nst, Wann, Dauer, Rufnummer, Kosten,Typ) VALUES (?,?,?,?,?,0)";
                            System.Data.OleDb.OleDbCommand cmd;
                            cmd = new System.Data.OleDb.OleDbCommand(sqlStr, TabelleNstconnection);
                            cmd.Parameters.AddWithValue("@Nst", Nst);
                            cmd.Parameters.AddWithValue("@Wann", wann.ToString());
                            cmd.Parameters.AddWithValue("@Dauer", Dauer + " ");
                            cmd.Parameters.AddWithValue("@Rufnummer", Rufnummer);
                            // Two decimals, formatted in the current culture.
                            cmd.Parameters.AddWithValue("@Kosten", Kosten.ToString("0.00"));
                            cmd.ExecuteNonQuery();

                            bool Gast;
                            try
                            {
                                // This guest check only warns about charges on a guest row that is
                                // not checked in; it does not change the booking.
                                Gast = Convert.ToBoolean(dr["Gast"].ToString());
                            }
                            catch
                            {
                                Gast = false;
                            }

                            if (Gast == true)
                            {
                                try
                                {
                                    Gast = Convert.ToBoolean(dr["Eingecheckt"].ToString());
                                }
                                catch
                                {
                                    Gast = false;
                                }
                                if (Gast == false)
                                    DALNOREX_Mainform.Meldung("bei ausgecheckter Nst. " + Nst.ToString() + " sind Kosten angefallen.", false);
                            }


                        }
                    }
                    catch (Exception Ex)
                    {
                        // Errors in the PS branch only show this box; the Update below still runs,
                        // so columns changed before the failure are saved.
                        System.Windows.Forms.MessageBox.Show(Ex.ToString(), "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    }

                }
                // Writes the added default row and all changed columns in one call through the
                // generated commands.
                TabelleNstDataAdapter.Update(GDEOBIDataSet.TabelleNst);
            }
            catch (Exception Ex)
            {
                // Failures here skip the Update. A TabelleGsp row inserted earlier in this call
                // stays in the database.
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "ERROR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
            }
            finally
            {
                TabelleNstconnection.Close();
            }
        }


        /// <summary>
        /// Meant to be called on a timer tick; each tick handles at most one job, and the poll's
        /// result is ignored.
        /// </summary>
        public void Alle100ms()
        {            
            // While the phone link is not OK, jobs stay in TabAuftraege untouched.
            if (DALNOREX_Mainform.TelOK)
            {
                DatenZuSenden();
            }
        }

    }
}
