/*
 * Holds a text dialogue with a telephone switch over one TCP connection and passes database orders
 * to it. Alle100ms is called repeatedly, and each call counts as one tick. On each tick it
 * reconnects when due, appends waiting bytes to Response, and moves a state machine through
 * greeting, user name, password, version check and order exchange. It uses Timer ticks as waiting
 * periods. On each ready prompt, DatenZuSenden turns one TabAuftraege row into command lines on
 * the zurIntelliGate queue. WriteTel sends the front line and keeps it in LezterAuftrag, so the
 * next reply can be matched against it and h7 replies can update TabelleNst.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace DALNOREX
{
    /// <summary>
    /// The socket, the outgoing queue, the receive text and the dialogue state are all instance
    /// fields shared by Alle100ms, DatenZuSenden and WriteTel, so every step of the dialogue
    /// depends on what the previous tick left in them.
    /// </summary>
    public class IntelliGate
    {
        /// <summary>
        /// States of the dialogue. In IDLE no dialogue runs, and a socket that is still connected
        /// gets closed on the next tick.
        /// </summary>
        public enum STATUS
        {
            IDLE,
            /// <summary>
            /// Entered right after a successful connect, while waiting for the switch's first text.
            /// </summary>
            WARTEAUF_INIT,
            WARTEAUF_USER,
            WARTEAUF_USER_RESP,
            WARTEAUF_PW,
            WARTEAUF_PW_RESP,
            WARTEAUF_VERSION,
            WARTEAUF_AUFTRAG,
            /// <summary>
            /// Entered after an order line was written, while waiting for the switch to echo and
            /// answer it.
            /// </summary>
            WARETAUF_ANTWORT,
            TEST
        };

        /// <summary>
        /// Shown only while a connect attempt is running, and hidden again whether it succeeds or
        /// fails.
        /// </summary>
        private ConnectionInfo Info;

        /// <summary>
        /// FIFO of complete command lines, each ending in "\r", filled by DatenZuSenden and sent
        /// one at a time from index 0.
        /// </summary>
        private System.Collections.ArrayList	zurIntelliGate;
        private System.Collections.ArrayList	vonIntelliGate;

        /// <summary>
        /// Replaced by a fresh TcpClient every time it is closed, because a closed TcpClient is
        /// disposed and cannot connect again.
        /// </summary>
        private System.Net.Sockets.TcpClient bef_client;

        /// <summary>
        /// Ticks since the last connect check. Starting at 180 makes the first check happen on the
        /// 21st call (181 … 201 &gt; 200); after that, checks come every 201 calls.
        /// </summary>
        private int ZeitSek;
        /// <summary>
        /// Ticks since the last state change or reset. Each state acts only once Timer exceeds its
        /// own threshold, which gives the switch time to answer.
        /// </summary>
        private int Timer;

        private IntelliGate.STATUS Status;

        /// <summary>
        /// Holds the full line just sent, for the no-answer message, until a reply is parsed; it
        /// then becomes the command word before the first tab, or stays empty.
        /// </summary>
        private string Auftrag;
        /// <summary>
        /// Whatever follows the echoed order text in the reply; it is kept from the previous reply
        /// when a new one cannot be split.
        /// </summary>
        private string Antwort;
        /// <summary>
        /// Collects received text across ticks until a state consumes it and clears it.
        /// </summary>
        private string Response;
        /// <summary>
        /// The last line written by WriteTel, without its final character, used to recognise the
        /// echo in the switch's reply.
        /// </summary>
        private string LezterAuftrag;

        /// <summary>
        /// Bounds a single read to 1024 bytes; anything more stays in the socket for the following
        /// ticks.
        /// </summary>
        private byte[] I_Buffer;

        /// <summary>
        /// ID of the row read by DatenZuSenden, used afterwards to delete exactly that row.
        /// </summary>
        private int DataID;
        /// <summary>
        /// Set when DatenZuSenden found a row; it decides whether the delete step runs.
        /// </summary>
        private bool datenDa;

        /// <summary>
        /// Sets the tick counters and the shared sequence counter, and creates the queues, socket,
        /// info window and buffer. Any exception is shown in a message box, and the assignments
        /// after the failing line are skipped.
        /// </summary>
        public IntelliGate()
        {
            try
            {
                ZeitSek = 180;
                Timer   = 0;
                zurIntelliGate = new System.Collections.ArrayList();
                vonIntelliGate = new System.Collections.ArrayList();
                // GetHostAddresses throws when the configured name cannot be resolved, and [0]
                // throws on an empty result; both end in the catch below.
                System.Net.IPAddress Address = System.Net.Dns.GetHostAddresses(DALNOREX_Mainform.Conf.IG_ADRESS)[0];
                bef_client = new System.Net.Sockets.TcpClient();
                Status = STATUS.IDLE;
                // LaufendeNr is a shared counter that DatenZuSenden and Head raise and wrap modulo
                // 1000.
                DALNOREX_Mainform.LaufendeNr = 0;
                Info = new ConnectionInfo();
                I_Buffer = new byte [1024];
            }
            catch(Exception e)
            {
				MessageBox.Show(e.ToString(),"Intelligate to Cil",MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1); 
            }
        }
        /// <summary>
        /// Takes the first row of TabAuftraege, appends the matching command lines to
        /// zurIntelliGate, then deletes that row by ID in a second connection; returns whether a
        /// row was found. Only one row is handled per call.
        /// </summary>
        private bool DatenZuSenden()
        {
            datenDa = false;

            System.Data.OleDb.OleDbConnection SQL_conn = new System.Data.OleDb.OleDbConnection();
            // There is no ORDER BY, so which row counts as first is left to the database.
            string SQL_Select = "SELECT * FROM TabAuftraege";  
            System.Data.OleDb.OleDbCommand SQL_Cmd = new System.Data.OleDb.OleDbCommand(SQL_Select, SQL_conn);    

            try
            {
                SQL_conn.ConnectionString =	DALNOREX_Mainform.Conf.GDE_Connectionstring;

                SQL_conn.Open() ;
                System.Data.OleDb.OleDbDataReader myReader = SQL_Cmd.ExecuteReader();

                if(myReader.Read())                                               
                {
                    // Set before the fields are converted, so a row with unconvertible fields, or
                    // with a Typ that has no case, is still deleted without queuing anything.
                    datenDa = true;

                    try
                    {
                        DataID = Convert.ToInt32(myReader["ID"].ToString());
                        int Typ	  = Convert.ToInt32(myReader["Typ"].ToString());
                        int Nst   = Convert.ToInt32(myReader["Nst"].ToString());
                        string GastName	= myReader["Gastname"].ToString();
                        DateTime W_Zeit = Convert.ToDateTime(myReader["W_Zeit"].ToString());
                        string Para_1 = myReader["Para_1"].ToString();
                        // Wraps from 999 back to 0.
                        DALNOREX_Mainform.LaufendeNr ++;
                        DALNOREX_Mainform.LaufendeNr %= 1000;

                        // Four-digit hour and minute, e.g. a W_Zeit of 07:05 gives "0705".
                        string ZeitString = W_Zeit.Hour.ToString("d2") + W_Zeit.Minute.ToString("d2");
                        int AnzahlDigits = 0;

                        // A Para_1 that is not a number falls back to 11, so case 69 sends "1";
                        // for example, Para_1 "4" sends "0".
                        try
                        {
                            AnzahlDigits = Convert.ToInt32(Para_1);
                        }
                        catch
                        {
                            AnzahlDigits = 11;
                        }

                        // Each Typ becomes lines of the form command, tab, Nst, tab, value, "\r".
                        // For example, Typ 61 with Nst 212 and an empty name queues "h2\t212\t1\r"
                        // and then "h4\t212\tZimmer\r". Typ values without a case add nothing.
                        switch(Typ)
                        {
                            case 60:	
                                zurIntelliGate.Add("h2" + "\t" + Nst.ToString() + "\t" + "0" + "\r");
                                zurIntelliGate.Add("h4" + "\t" + Nst.ToString() + "\t" + "0" + "\r");
                                break;  
                            case 61:
                                // An empty guest name is replaced by "Zimmer", so the h4 line
                                // always carries a value.
                                if(GastName=="")
                                    GastName = "Zimmer";
                                zurIntelliGate.Add("h2" + "\t" + Nst.ToString() + "\t" + "1" + "\r");
                                zurIntelliGate.Add("h4" + "\t" + Nst.ToString() + "\t" + GastName + "\r");
                                break;  
                            case 62:
 
                                if(GastName=="")
                                    GastName = "Zimmer";
                                zurIntelliGate.Add("h4" + "\t" + Nst.ToString() + "\t" + GastName + "\r");
                                break;
                            case 63:
                                // Only this line has a fourth field, the configured HotelNst.
                                zurIntelliGate.Add("h12" + "\t" + Nst.ToString() + "\t" + "1" + "\t" + DALNOREX_Mainform.Conf.HotelNst + "\r");
                                break;  
                            case 64:	
                                zurIntelliGate.Add("h12" + "\t" + Nst.ToString() + "\t" + "0" + "\r");
                                break;  
                            case 65:
                                // Carries the four-digit ZeitString built above.
                                zurIntelliGate.Add("h6" + "\t" + Nst.ToString() + "\t" + "1" + "\t" + ZeitString + "\r");
                                break;	
                            case 66:	
                                zurIntelliGate.Add("h6" + "\t" + Nst.ToString() + "\t" + "0" + "\r");
                                break;
                            case 67:
                                zurIntelliGate.Add("h5" + "\t" + Nst.ToString() + "\t" + "0" + "\r");
                                break;
                            case 68:
                                zurIntelliGate.Add("h5" + "\t" + Nst.ToString() + "\t" + "1" + "\r");
                                break;
                            case 69:
                                // Digit counts of 10 or more give "1"; 9 or fewer give "0".
                                if(AnzahlDigits>9)
                                    zurIntelliGate.Add("h8" + "\t" + Nst.ToString() + "\t" + "1" + "\r");
                                else
                                    zurIntelliGate.Add("h8" + "\t" + Nst.ToString() + "\t" + "0" + "\r");
                                break;
                            case 71:
                                // h7 has no value field; the switch's answer to it is what updates
                                // TabelleNst in Alle100ms.
                                zurIntelliGate.Add("h7" + "\t" + Nst.ToString() + "\r");
                                break;
                            default:
                                break;
                        }
                    }
                    catch
                    {
                        
                    }
                }
            }
            catch
            {
                // Reading or opening failures are reported here; datenDa stays false unless the
                // failure came after a row was read.
                DALNOREX_Mainform.Meldung("Fehler beim lesen der Auftragsdatei",true);
            }
            finally
            {
                    SQL_conn.Close();
            }

            if(datenDa)
            {
                // Uses a separate connection because the reading one was closed in the finally
                // block above.
                string SQL_Del =  "DELETE * FROM TabAuftraege WHERE ID = " + DataID;
                System.Data.OleDb.OleDbConnection SQL_conn_d = new System.Data.OleDb.OleDbConnection();
                System.Data.OleDb.OleDbCommand SQL_Cmd_d = new System.Data.OleDb.OleDbCommand (SQL_Del, SQL_conn_d);
                try
                {
                    SQL_conn_d.ConnectionString	= DALNOREX_Mainform.Conf.GDE_Connectionstring;

                    SQL_conn_d.Open() ;
                    SQL_Cmd_d.ExecuteNonQuery();
                }
                catch
                {
                    DALNOREX_Mainform.Meldung("Fehler beim löschen der Auftragsdatei",true);
                }
                finally
                {
                    SQL_conn_d.Close();
                }		
            }
            // Alle100ms calls this but ignores the result and checks the queue count instead.
            return datenDa;
        }

        /// <summary>
        /// One tick of the dialogue. Returns the name of the current state, "" right after a reply
        /// was handled, or "Fehler" when an exception reaches the outer catch.
        /// </summary>
        public string Alle100ms()
        {
            // Both counters advance on every call, before any state is examined.
            ZeitSek ++;
            Timer  ++;

            try
            {
                // A login or an order exchange that went wrong leaves the link idle; the connection
                // is closed so that it is built up again.
                if(Status == STATUS.IDLE && bef_client.Connected)
                {
                    bef_client.Close();
                    bef_client = new System.Net.Sockets.TcpClient();
                }
                // A connect attempt happens only on these periodic checks and only when the socket
                // is not connected; between checks a dropped link just waits.
                if(ZeitSek > 200)
                {
                    if (!bef_client.Connected)
                    {
                        try
                        {
                            Info.Show();
                            Info.Refresh();

                            // Connect blocks this call until it succeeds or fails, which is why
                            // the info window is painted before it.
                            bef_client.Connect(DALNOREX_Mainform.Conf.IG_ADRESS,DALNOREX_Mainform.Conf.IG_BEF_PORT);
                            DALNOREX_Mainform.Meldung("Z Verbindung zur Telefonanlage hergestellt !",false);
                            Status = STATUS.WARTEAUF_INIT;
                            Response = "";
                            Timer = 0;
                        }
                        catch
                        {
                            DALNOREX_Mainform.Meldung("Z Verbindung zur Telanlage konnte nicht hergestellt werden ", true);
                            // After a failed attempt, a fresh client is ready for the next
                            // periodic check.
                            bef_client.Close();
                            bef_client = new System.Net.Sockets.TcpClient();
                            Status = STATUS.IDLE;
                        }
                        finally
                        {
                            Info.Hide();
                        }
                    }
                    // Reset even when already connected, so the next check comes a full period
                    // later.
                    ZeitSek = 0;
                }
		
                // Available lets the read below take only bytes already present, so it does not
                // wait; text is decoded with the system default code page.
                int bytes = bef_client.Available;
                if (bytes>0) 
                {
                    System.IO.Stream s = bef_client.GetStream();
                    int numbytes = s.Read(I_Buffer,0,Math.Min(bytes,I_Buffer.Length));
                    Response += System.Text.Encoding.Default.GetString(I_Buffer,0,numbytes);
                }

                // Every state below waits until Timer passes its threshold, then judges all the
                // text gathered in Response since the last reset.
                switch(Status)
                {
                    case STATUS.WARTEAUF_INIT:
                        // Waits more than 5 ticks for the greeting. If nothing arrived, the socket
                        // is replaced; because the new client is not connected, nothing more
                        // happens here until the next periodic check reconnects and re-enters this
                        // state.
                        if(bef_client.Connected && Timer > 5)
                        {
                            if(Response.Length > 0)
                            {
                                Response = Response.Trim();
                                // On "BUSY", the received text is discarded and another 5 ticks
                                // are waited.
                                if(Response == "BUSY")
                                {
                                    if(DALNOREX_Mainform.Conf.GspDatenAnz)
                                        DALNOREX_Mainform.Meldung("V BUSY",false);
                                    Response = "";
                                    Timer = 0;
                                }
                                else
                                {
                                    if(DALNOREX_Mainform.Conf.GspDatenAnz)
                                        DALNOREX_Mainform.Meldung("V TelNet Header",false);

                                    // Any other greeting is answered with a fixed three-character
                                    // string before the user-name prompt is expected.
                                    WriteTel("ÿý" + "\x01");
                                    if(DALNOREX_Mainform.Conf.SendeDatenAnz)
                                        DALNOREX_Mainform.Meldung("Z Antwort auf TelNet Header",false);
                                    Status = STATUS.WARTEAUF_USER;
                                    Response = "";
                                    Timer = 0;
                                }
                            }
                            else
                            {
                                if (bef_client!=null)
                                {
                                    bef_client.Close();
                                }
                                bef_client = new System.Net.Sockets.TcpClient();
                            }
                        }
                        break;
                    case STATUS.WARTEAUF_USER:
                        // The prompt is compared in upper case, so any capitalisation of
                        // "username:" matches. Anything else, or no text, leads to IDLE and a
                        // closed socket on the next tick.
                        if(bef_client.Connected && Timer > 2)
                        {
                            if (Response.Length>0)
                            {
                                Response = Response.Trim().ToUpper();

                                if(DALNOREX_Mainform.Conf.GspDatenAnz)
                                    DALNOREX_Mainform.Meldung("V " + Response,false);

                                if (Response=="USERNAME:")
                                {
                                    WriteTel( DALNOREX_Mainform.Conf.UserName + "\r");
                                    if(DALNOREX_Mainform.Conf.SendeDatenAnz)
                                        DALNOREX_Mainform.Meldung("Z Username",false);

                                    Status = STATUS.WARTEAUF_PW;
                                    Response = "";
                                    Timer = 0;
                                    // Leaves the switch so the IDLE fallback below does not run.
                                    break;
                                }
                            }
                            Status = STATUS.IDLE;
                            Response = "";
                            Timer = 0;
                        }
                        break;
                    case STATUS.WARTEAUF_PW:
                        if(bef_client.Connected && Timer > 2)
                        {
                            if(Response.Length > 0)
                            {
                                Response = Response.Trim();
                                // Takes the text after the first newline; with no newline, IndexOf
                                // gives -1 and the whole string is used. For example,
                                // "Login\nPassword:" yields "Password:".
                                string LetzteZeile = Response.Substring(Response.IndexOf('\n')+1,Response.Length-(Response.IndexOf('\n')+1));

                                if(DALNOREX_Mainform.Conf.GspDatenAnz)
                                    DALNOREX_Mainform.Meldung("V " + LetzteZeile,false);
					
                                // Unlike the user-name prompt, this comparison is case-sensitive.
                                if(LetzteZeile == "Password:")
                                {
                                    WriteTel(DALNOREX_Mainform.Conf.Password + "\r");
                                    if(DALNOREX_Mainform.Conf.SendeDatenAnz)
                                        DALNOREX_Mainform.Meldung("Z Password",false);
                                    Status = STATUS.WARTEAUF_VERSION;
                                    Response = "";
                                    Timer = 0;
                                    break;
                                }
                            }
                            Status = STATUS.IDLE;
                            Response = "";
                            Timer = 0;
                        }
                        break;
                    case STATUS.WARTEAUF_VERSION:
                        if(bef_client.Connected && Timer > 3)
                        {
                            if(Response.Length > 0)
                            {
                                Response = Response.Trim();
                                string LetzteZeile = Response.Substring(Response.IndexOf('\n')+1,Response.Length-(Response.IndexOf('\n')+1));

                                if(DALNOREX_Mainform.Conf.GspDatenAnz)
                                    DALNOREX_Mainform.Meldung("V " + LetzteZeile,false);
					
                                // Login succeeds only when that text equals the configured
                                // VersionP exactly; any other text, or none, ends in IDLE.
                                if(LetzteZeile == DALNOREX_Mainform.Conf.VersionP)			
                                {
                                    DALNOREX_Mainform.Meldung("V Version OK, erfolgreich angemeldet!",false);
                                    // The CR asks the switch for its ready prompt, which the next
                                    // state expects to contain "e0".
                                    WriteTel("\r");
                                    if(DALNOREX_Mainform.Conf.SendeDatenAnz)
                                        DALNOREX_Mainform.Meldung("Z CR",false);
                                    Status = STATUS.WARTEAUF_AUFTRAG;
                                    Response = "";
                                    Timer = 0;
                                }
                                else
                                {
                                    DALNOREX_Mainform.Meldung("V Version falsch , nicht angemeldet!",true);
                                    Status = STATUS.IDLE;
                                    Response = "";
                                    Timer = 0;
                                }
                            }
                            else
                            {
                                Status = STATUS.IDLE;
                                Response = "";
                                Timer = 0;
                            }
                        }
                        break;

                    case STATUS.WARTEAUF_AUFTRAG:
                        // A reply containing "e0" anywhere counts as ready. A database row is then
                        // pulled in and the front of the queue is sent; an empty queue, or no text
                        // at all, is answered with CR to prompt again. Any other reply leads to
                        // IDLE.
                        if(bef_client.Connected && Timer > 2)
                        {
                            if(Response.Length > 0)
                            {	
                                Response = Response.Trim();
                                if(Response.IndexOf("e0") != -1)
                                {
                                    DALNOREX_Mainform.TelOK = true;
                                    // Called on every ready prompt, so the queue grows by at most
                                    // one row per cycle and may still hold lines from earlier
                                    // rows.
                                    DatenZuSenden();
							
                                    if(zurIntelliGate.Count > 0)
                                    {
                                        // If the write fails, the line stays at the front and the
                                        // state, Timer and Response are unchanged. The next tick
                                        // then repeats this branch, pulling in another row and
                                        // trying again.
                                        if(WriteTel(zurIntelliGate[0].ToString()))
                                        {
                                            if(DALNOREX_Mainform.Conf.SendeDatenAnz)
                                                DALNOREX_Mainform.Meldung("Z " + zurIntelliGate[0].ToString(),false);
                                            Status = STATUS.WARETAUF_ANTWORT;
                                            // Kept so that a missing answer can be reported with
                                            // the full line.
                                            Auftrag = zurIntelliGate[0].ToString();
                                            zurIntelliGate.RemoveAt(0);
                                            Timer = 0;
                                            Response = "";
                                        }
                                    }

                                    else
                                    {
                                        Response = "";
                                        WriteTel("\r");
                                        Timer = 0;
                                    }
                                }
                                else
                                {	
                                    if(DALNOREX_Mainform.Conf.SendeDatenAnz)
                                        DALNOREX_Mainform.Meldung("Z falsche Antwort " + Response,false);
                                    Response = "";
                                    // Timer is not reset here; the IDLE state closes the socket on
                                    // the next tick anyway.
                                    Status = STATUS.IDLE;
                                }		
                            }

                            else
                            {
                                Response = "";
                                WriteTel("\r");
                                Timer = 0;
                            }
                        }
                        break;
                    case STATUS.WARETAUF_ANTWORT:
                        // Losing the connection in this state leads to IDLE. Otherwise the reply
                        // is judged after more than 4 ticks, and without any reply the order is
                        // given up after more than 10.
                        if(bef_client.Connected)
                        {
                            if(Timer > 4)
                            {
                                if(Response.Length > 0)
                                {
                                    Response = Response.Trim();
                                    if(DALNOREX_Mainform.Conf.GspDatenAnz)	
                                        DALNOREX_Mainform.Meldung("V " + Response,false);

                                    // Cleared so that a reply of one character skips the parsing
                                    // and reaches the default case below with an empty command
                                    // word.
                                    Auftrag ="";
                                    if(Response.Length	> 1)
                                    {
                                        // An error answer is the echoed order followed directly by
                                        // "e" and two characters. For example, with LezterAuftrag
                                        // "h5\t212\t0" and Response "h5\t212\t0e03", Fehler Nr. 03
                                        // is logged and the dialogue returns to waiting for the
                                        // prompt.
                                        if(Response.Length > LezterAuftrag.Length)
                                        {
                                            // wenn Auftragseinheit e XX - XX = Fehlernummer des Auftrages
                                            if(Response.Substring(Response.IndexOf(LezterAuftrag)+LezterAuftrag.Length,1) == "e")
                                            {
                                                if(DALNOREX_Mainform.Conf.GspDatenAnz)
                                                    DALNOREX_Mainform.Meldung("V Fehler Nr. " + Response.Substring(Response.IndexOf(LezterAuftrag)+LezterAuftrag.Length,2) + " im Auftrag " + LezterAuftrag,false);
                                                Status = STATUS.WARTEAUF_AUFTRAG;
                                                Response = "";
                                                Timer = 0;
                                                break;
                                            }
                                        }
                                        try
                                        {
                                            // When the reply starts with the echoed line, Auftrag
                                            // becomes the text before the first tab and Antwort
                                            // the text after the echo. A reply shorter than
                                            // LezterAuftrag makes this comparison throw; the catch
                                            // below logs it, and the switch then sees an empty
                                            // Auftrag.
                                            if(Response.Substring(0,LezterAuftrag.Length) == LezterAuftrag.Trim())
                                            {
                                                try
                                                {
                                                    // A reply without a tab makes Substring throw;
                                                    // Auftrag then stays empty and the default case logs
                                                    // the reply.
                                                    Auftrag = Response.Substring(0,Response.IndexOf('\t'));
                                                }
                                                catch
                                                {
                                                    DALNOREX_Mainform.Meldung("V Fehler bei Zuortnung Auftrag",true);
                                                }
                                                try
                                                {
                                                    Antwort = Response.Substring(LezterAuftrag.Length,Response.Length - LezterAuftrag.Length);
                                                }
                                                catch
                                                {
                                                    DALNOREX_Mainform.Meldung("V Fehler bei Zuortnung Parameter",true);
                                                }
                                            }
                                            else
                                            {
                                                if(DALNOREX_Mainform.Conf.GspDatenAnz)
                                                    DALNOREX_Mainform.Meldung("V unerwartete Antwort",false);
                                                Status = STATUS.WARTEAUF_AUFTRAG;
                                                Response = "";
                                                Timer = 0;
                                                break;
                                            }
                                        }
                                        catch(System.Exception e)
                                        {
                                            DALNOREX_Mainform.Meldung("V (1)" + e.ToString(),true);
                                        }
                                    }

                                    // Only h7 changes data; the other known command words end
                                    // quietly, and any other word, including an empty one, is
                                    // logged with the reply.
                                    switch(Auftrag)
                                    {
                                        case "h2":
                                            if(Antwort.Length <= 0)
                                            {
                                                break;
                                            }
                                            break;
                                        case "h1":
                                            if(Antwort.Length	<= 0)
                                            {
                                                break;
                                            }
                                            break;
                                        case "h7":
                                            if(Antwort.Length <= 0)
                                            {
                                                break;
                                            }
                                            int Nst = 0;
                                            try
                                            {
                                                // The extension is the text after the first tab of
                                                // the sent line, e.g. "h7\t212" gives 212. If it is
                                                // not a number, the reply is dropped, but the state
                                                // still returns to waiting for the prompt.
                                                Nst   = Convert.ToInt32(LezterAuftrag.Substring(LezterAuftrag.IndexOf('\t')+1,LezterAuftrag.Length-(LezterAuftrag.IndexOf('\t')+1)));
                                            }
                                            catch
                                            {
                                                break;
                                            }

                                            GDEOBIDataSet TempDBData	= new GDEOBIDataSet();					// Datenspeicher
                                            string SQL_Datenbank		= "SELECT * FROM TabelleNst";			// "Standart" Sql-Befehl
                                            System.Data.OleDb.OleDbConnection myConnect	= new System.Data.OleDb.OleDbConnection();						    // die eigentliche Verbindung zum DB
                                            System.Data.OleDb.OleDbDataAdapter myAdapter = new System.Data.OleDb.OleDbDataAdapter(SQL_Datenbank,myConnect);	// Korreliert DataSet mit DB - Verbindung
                                            // The command builder attaches itself to the adapter
                                            // and derives the insert and update commands from the
                                            // SELECT, which Update below needs.
                                            new System.Data.OleDb.OleDbCommandBuilder(myAdapter);

                                            try
                                            {
                                                myConnect.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                                                myConnect.Open();
                                                bool NstVorhanden = false;
                                                myAdapter.Fill(TempDBData.TabelleNst);
                                                int j = 0;
                                                // After the loop, j is the index of the matching
                                                // row, or Count when none matches.
                                                for( ;j < TempDBData.TabelleNst.Count;j++)
                                                {
                                                    if(TempDBData.TabelleNst[j].Nst == Nst)
                                                    {
                                                        NstVorhanden = true;
                                                        break;
                                                    }
                                                }

                                                // A new row is appended at index Count, which equals
                                                // j after a scan that found nothing. So Rows[j]
                                                // below addresses the right row in both cases.
                                                if(!NstVorhanden)
                                                { 
                                                    DateTime jetzt = DateTime.Now;
                                                    System.Data.DataRow neueRow;
                                                    neueRow = TempDBData.TabelleNst.NewRow(); 
                                                    neueRow["Nst"] = Nst.ToString();
                                                    neueRow["Name"] = DALNOREX_Mainform.Conf.DefName;
                                                    neueRow["Kostenstelle"] = DALNOREX_Mainform.Conf.DefKst.ToString();
                                                    neueRow["Gast"] = DALNOREX_Mainform.Conf.DefGast.ToString();
                                                    neueRow["KostenPP"] = DALNOREX_Mainform.Conf.DefGebPP.ToString();
                                                    neueRow["RufUntrdr"] = DALNOREX_Mainform.Conf.DefRu.ToString();
                                                    neueRow["GesKosten"] = 0;
                                                    neueRow["CheckIn"]   = jetzt.ToString();
                                                    neueRow["CheckOut"] =  jetzt.ToString();
                                                    neueRow["LastCheckOut"] = jetzt.ToString();
                                                    neueRow["Eingecheckt"]  = false.ToString();
                                                    TempDBData.TabelleNst.Rows.Add(neueRow);		
                                                    DALNOREX_Mainform.Meldung("Nst. " + Nst.ToString() + " hinzugefügt.",true);
                                                }						

                                                System.Data.DataRow NstRow = TempDBData.TabelleNst.Rows[j];
						
                                                // Only "0" and "1" set the telephone state; other
                                                // answers are logged and leave it unchanged, though
                                                // a newly added row is still saved.
                                                if(Antwort == "0")
                                                    NstRow["TelZustand"] = "aufgelegt";
                                                else if(Antwort == "1")
                                                    NstRow["TelZustand"] = "besetzt";				
                                                else
                                                    DALNOREX_Mainform.Meldung("V  Fehlerhafter Zustand",false);

                                                // Writes the inserted row and the changed state back
                                                // through the commands from the command builder.
                                                myAdapter.Update(TempDBData.TabelleNst);
                                            }
                                            catch(Exception ex)
                                            {
					
                                                MessageBox.Show(ex.ToString(),"ERROR",MessageBoxButtons.OK,MessageBoxIcon.Hand,MessageBoxDefaultButton.Button1); 
                                            }
                                            finally
                                            {
                                                myConnect.Close();
                                            }
                                            break;
                                        case "h4":
                                            break;
                                        case "h5":
                                            break;
                                        case "h6":
                                            break;
                                        case "h8":
                                            break;
                                        case "h12":
                                            break;
                                        default:
                                            DALNOREX_Mainform.Meldung("V  " + Auftrag + " ist " + Response,false);
                                            break;
                                    }
                                    // Any parsed reply returns the dialogue to waiting for the
                                    // ready prompt, whatever the command was.
                                    Status = STATUS.WARTEAUF_AUFTRAG;
                                    Timer = 0;
                                    Response	= "";
                                    return "";
                                }
                                else
                                {
                                    // After more than 10 ticks without text, the order is logged
                                    // as unanswered and dropped; it is not queued again.
                                    if(Timer > 10)
                                    {
                                        Status	= STATUS.WARTEAUF_AUFTRAG;
                                        Response	= "";
                                        DALNOREX_Mainform.Meldung("V keine Antwort auf " + Auftrag,false);
                                        Timer = 0;
                                    }
				
                                }
                            }
                        }
                        else
                        {
                            Status = STATUS.IDLE;
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                // Any exception not handled inside a state ends this tick here, with the state
                // left as it was.
                DALNOREX_Mainform.Meldung("V " + e.ToString(),true);
                return "Fehler";
            }
            return Status.ToString();
        }

        /// <summary>
        /// Builds a fixed-width header and advances the shared counter. For example, Auftrag 5 and
        /// Nst 12 with the counter going from 41 to 42 give "05 042 ", the date as "yyMMdd HHmm",
        /// then " 12" padded to four characters and a trailing space.
        /// </summary>
        private string Head(int Auftrag,int Nst)
        {
            DateTime now = DateTime.Now;
            DALNOREX_Mainform.LaufendeNr ++;
            DALNOREX_Mainform.LaufendeNr %= 1000;
			
            return string.Format("{0,2:00} {1,3:000} {2,11:yyMMdd HHmm} {3,-4} ",Auftrag,DALNOREX_Mainform.LaufendeNr,now,Nst);
        }
		
        /// <summary>
        /// Sends a line as single bytes and returns true after Stream.Write, or false on any
        /// exception. LezterAuftrag is set before sending, so it changes even when the write fails.
        /// </summary>
        private bool WriteTel(string was)
        {
            try
            {
	
                // Drops the final character, the "\r", so the stored text matches the echo after
                // Response was trimmed. An empty string makes Substring throw, and the method
                // returns false.
                LezterAuftrag = was.Substring(0,was.Length-1);
                byte[] WriteBuffer = new byte[was.Length];
			
                for(int i=0; i <  was.Length ; i++)
                {
                    try
                    {
                        // Casting a char to byte keeps only its low 8 bits, so characters above
                        // 255 are sent altered.
                        WriteBuffer[i] = (byte) was[i];
                    }
                    catch
                    {
                        WriteBuffer[i] = 0x20;
                    }
                }
			
                System.IO.Stream stream = bef_client.GetStream();
                // The write goes straight to the network stream; the loop above made the buffer
                // exactly as long as the line.
                stream.Write(WriteBuffer,0,was.Length);
		
                return true;
            }
            catch
            {
                return false;
            }
	
        }
    }
}
