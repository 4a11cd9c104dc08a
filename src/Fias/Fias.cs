/*
 * Runs a framed text link to a phone system over TCP, in one of three modes chosen by TELANL: an
 * outgoing Chilkat socket with a certificate-fingerprint check (NFON), a TcpListener that waits
 * for the system to connect (AS400), or no connection at all (NUR_CDR). The constructor sets up
 * the transport and starts a worker thread in myStartingMethod, which loops polling the
 * connection, splitting incoming bytes into STX/ETX frames for Verarbeiten and writing queued
 * telegrams. Link-control telegrams in LinkSendeliste are always sent before commands queued
 * through sendCommand in Sendeliste. Verarbeiten answers link records itself, updating LinkLebt,
 * AppliInf and the caller's Befehlsliste, and passes every other record to ComandReceived. In NFON
 * mode Connect must be called after construction before anything is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using Chilkat;

namespace Fias
{
    public class Fias
    {
        public delegate void FiaserrorHandler(object sender, MeldungsTye Auftrag, string e);
        public delegate void FiasComandReceivedEventHandler(object sender, string e);

        /// <summary>
        /// Selects the transport: NFON is the outgoing (optionally TLS) client socket, AS400 the
        /// local TCP listener, and NUR_CDR opens nothing, so sendCommand silently accepts commands.
        /// </summary>
        public enum TELANL
        {
            AS400,
            NFON,
            NUR_CDR
        }

        /// <summary>
        /// Category passed with every Meldung callback: STATUS for short state text, MELDUNG for
        /// log text, AUFTRAG for a command just sent, EMPFANG for a non-link record received, LINK
        /// for link telegrams in either direction.
        /// </summary>
        public enum MeldungsTye
        {
            STATUS,
            MELDUNG,
            AUFTRAG,
            EMPFANG,
            LINK
        };

        /// <summary>
        /// Filled from the fields of an incoming LD record by Verarbeiten and partly cleared on LE;
        /// getAppliInfo returns a copy because this is a struct.
        /// </summary>
        public struct AppliInfo
        {
            public String IF;
            public string DA;
            public String TI;
            public string Vers;
            public string RT;
            public string RL;
        };

        /// <summary>
        /// Every telegram on the wire is STX, the UTF-8 text, then ETX.
        /// </summary>
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        /// <summary>
        /// Largest payload the AS400 receiver buffers before it reports an overlong string and
        /// starts over at position 0.
        /// </summary>
        private const int BUFFER_LEN = 512;

        
        public event FiasComandReceivedEventHandler ComandReceived;
        public event FiaserrorHandler Meldung;
        
        protected Int32 TcpPort;
        protected string TcpAdress;
        protected IPAddress myTcpAdress;
        private Thread myThread;
        String AppliName;
        String AppliVersion;
        String AppliCopyr;
        AppliInfo AppliInf = new AppliInfo();
        /// <summary>
        /// Static, so the two-call stop state of Stop is shared by every Fias instance in the
        /// process.
        /// </summary>
        private static bool stoping = false;
        /// <summary>
        /// Becomes true when an LA record arrives and false on LE, on a lost NFON connection or on
        /// a first failed AS400 send; it also decides whether an incoming LS is answered with LS or
        /// LA.
        /// </summary>
        public bool LinkLebt = false;

        string Kunde;
        string Login;
        string Passwort;
        string fp;
        /// <summary>
        /// Counts NFON loop passes since the last send; reaching 3000 queues an LA keep-alive.
        /// </summary>
        int LinkLebtZeit;

        TELANL telanl;
        Chilkat.Socket socket = null;
        TcpListener server = null;
        bool ssl;
        string sslServerHost;
        int sslServerPort;
        bool ssl_ok = false;
        /// <summary>
        /// Makes sure a lost NFON connection is reported only once per outage; it is cleared again
        /// as soon as the socket is connected.
        /// </summary>
        bool gemeldet = false;
        bool laeuft = false;
        Chilkat.Cert cert;      
        /// <summary>
        /// Command telegrams from sendCommand; the worker thread removes the head only after it was
        /// written, so a failed write is retried on the next pass.
        /// </summary>
        List<string> Sendeliste;
        /// <summary>
        /// Link-control telegrams (LS, LA, LC); this queue is always emptied before Sendeliste is
        /// touched.
        /// </summary>
        List<string> LinkSendeliste;
        /// <summary>
        /// The caller's list, shared by reference: LD clears it and LR appends record definitions
        /// that PrPara later searches.
        /// </summary>
        List<string> Befehlsliste;
        public bool IsConnectet = false;
        /// <summary>
        /// AS400 pass counter, reset on each received ETX and each successful send; above 35000
        /// passes it queues an LA and reports the silence.
        /// </summary>
        int timer = 0;
        /// <summary>
        /// Seconds spent waiting for a pending AS400 connection, reported with each one-second poll
        /// and reset once a client is pending.
        /// </summary>
        int wartetimer;
        /// <summary>
        /// Keeps the AS400 inner loop running for one client; it is cleared only after a second
        /// failed send, which sends the worker back to waiting for a new connection.
        /// </summary>
        bool anforderung;

        /// <summary>
        /// Port is used both as the local listener port (AS400) and as the remote port for Connect
        /// (NFON), and Adresse is only used as the NFON remote host. A failed component unlock or a
        /// null inBefehlsliste returns before the worker thread is created, so the object then
        /// never sends or receives; a listener that fails to start is only shown in a message box,
        /// and the thread is still started.
        /// </summary>
        public Fias(TELANL anl, ref List<string> inBefehlsliste,string eigeneAdresse, string Adresse, int Port, bool inSSL, string inKunde, string inLogin, string inPasswort, string infp,string inAppliName, string inAppliVersion, string inAppliCopyr)
        {
            Kunde = inKunde;
            Login = inLogin;
            Passwort = inPasswort;
            fp = infp;
            AppliName = inAppliName;
            AppliVersion = inAppliVersion;
            AppliCopyr = inAppliCopyr;
            telanl = anl;
            // Parse throws on a text that is not an IP address, so every mode needs a valid
            // eigeneAdresse even though only AS400 binds to it.
            myTcpAdress = IPAddress.Parse(eigeneAdresse);

            if (telanl == TELANL.NFON)
            {
                socket = new Chilkat.Socket();

                bool success = socket.UnlockComponent("CHILKAT_UNLOCK_CODE");
                if (success != true)
                {
                    System.Windows.Forms.MessageBox.Show("Failed to unlock SSL component");
                    return;
                }
            }
            else
            {
                if (telanl == TELANL.AS400)
                {
                    try
                    {

                        server = new TcpListener(myTcpAdress, Port);
                        server.Start();
                        // Set here so the AS400 worker loop runs; the NFON worker sets it itself
                        // when it starts.
                        laeuft = true;

                    }
                    catch (System.Exception v)
                    {
                        System.Windows.Forms.MessageBox.Show(v.ToString());
                    };

                }
                else
                {
                    if (telanl == TELANL.NUR_CDR)
                    {
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show("diese telefonanlage wird nicht unterstützt.!");
                    }
                }
            };

            if (inBefehlsliste == null)
            {
                System.Windows.Forms.MessageBox.Show("Befehlsliste ist nicht initialisiert.");
                return;
            }
            Befehlsliste = inBefehlsliste;

            ssl_ok = false;

            ssl = inSSL;
            sslServerHost = Adresse;
            sslServerPort = Port;

            Sendeliste = new List<string>();
            LinkSendeliste = new List<string>();
            // Started last, after both queues exist, because the worker reads them from its first
            // pass on.
            myThread = new Thread(new ThreadStart(myStartingMethod));
            myThread.Start();
        }

        /// <summary>
        /// For NFON a single call closes the socket and aborts the worker. For AS400 stopping takes
        /// at least two calls: the first queues an LE (only when connected) and returns false, and
        /// later calls return true only once Sendeliste has been emptied by the worker, then stop
        /// the listener and abort the thread. A caller therefore has to repeat Stop until it
        /// returns true; any exception also yields true.
        /// </summary>
        public bool Stop()
        {
            try
            {
                if (telanl == TELANL.NFON)
                {
                    if (socket != null)
                    {
                        socket.Close(20000);
                        if (Meldung != null)
                        {
                            // Reports the socket's session log text before the client is shut
                            // down.
                            Meldung(this, MeldungsTye.MELDUNG, socket.SessionLog);
                        };
                    };
                    IsConnectet = false;
                    if (Meldung != null)
                    {
                        Meldung(this, MeldungsTye.MELDUNG, sslServerHost.ToString() + " TCP Client beendet");
                    };
                    laeuft = false;
                    myThread.Abort();
                    cert = null;
                    return true;
                }
                else
                {
                    if (telanl == TELANL.AS400)
                    {
                        if (stoping == false)
                        {
                            DateTime rightNow = DateTime.Now;
                            if (IsConnectet)
                            {
                                // Goes through sendCommand into Sendeliste, so the LE is written
                                // by the worker thread, and the second phase below waits for
                                // exactly that queue to drain.
                                sendCommand("LE|DA" + rightNow.ToString("yyMMdd") + "|TI" + rightNow.ToString("HHmm") + "|");
                            };
                            if (Meldung != null)
                            {
                                Meldung(this, MeldungsTye.MELDUNG, "TCP Server gestopt.");
                            };
                            stoping = true;
                        }
                        else
                        {
                            // While commands are still queued this branch does nothing and the
                            // method returns false so the caller tries again.
                            if (Sendeliste.Count == 0)
                            {
                                laeuft = false;
                                LinkLebt = false;
                                stoping = false;
                                server.Stop();
                                myThread.Abort();
                                return true;
                            };
                        };
                        return false;
                    }
                };
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Closes the NFON socket and copies its connected state into IsConnectet; without a socket
        /// the access to IsConnected throws and the catch ends the call silently.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (socket != null)
                {
                    // 20000 is the maximum wait in milliseconds handed to the Chilkat Close call.
                    socket.Close(20000);
                };
                IsConnectet = socket.IsConnected;
                if (Meldung != null)
                {
                    Meldung(this, MeldungsTye.MELDUNG, sslServerHost.ToString() + " Verbindung disconnectet.");
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only the NFON mode creates socket, so this works only in that mode.
        /// </summary>
        public string SSL_Version()
        {
            return socket.Version;
        }

        /// <summary>
        /// Null until an NFON Connect has read the server certificate, and null again after Stop.
        /// </summary>
        public Chilkat.Cert getCert()
        {
            return cert;
        }

        /// <summary>
        /// For NFON this opens the socket if it is not open yet (2000 ms timeout, TLS when ssl is
        /// set), compares the server certificate's SHA-1 thumbprint with fp and queues the LS login
        /// telegram; the worker thread then sends it. AS400 and NUR_CDR just return true, because
        /// there the worker thread or nothing at all handles the connection. Any exception yields
        /// false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (telanl == TELANL.NFON)
                {
                    cert = null;
                    if (socket.IsConnected == false)
                    {
                        ssl_ok = socket.Connect(sslServerHost, sslServerPort, ssl, 2000);
                        if (ssl_ok == false)
                        {
                            return false;
                        }
                    };
                    cert = socket.GetSslServerCert();
                    if (Meldung != null)
                    {
                        Meldung(this, MeldungsTye.MELDUNG, sslServerHost.ToString() + " connectet.");
                    };

                    // Plain case-sensitive string comparison, so fp has to be given in exactly the
                    // form the certificate's Sha1Thumbprint returns; on mismatch the socket is
                    // closed and false returned.
                    if (getCert().Sha1Thumbprint != this.fp)
                    {
                        if (Meldung != null)
                        {
                            Meldung(this, MeldungsTye.MELDUNG, sslServerHost.ToString() + " FingerPrint ist falsch.");
                        };
                        socket.Close(20000);
                        return false;
                    };
                    if (Meldung != null)
                    {
                        Meldung(this, MeldungsTye.MELDUNG, sslServerHost.ToString() + " FingerPrint ist OK.");
                    };

                    // Makes the Chilkat string calls, including ReceiveString in the worker loop,
                    // use UTF-8 to match the bytes that are sent.
                    socket.StringCharset = "UTF-8";

                    // The login carries ST, LI and PW fields; the worker masks PW with
                    // OhnePasswort before it logs the telegram.
                    LinkSendeliste.Add("LS" +
                                        "|DA" + DateTime.Now.ToString("yyMMdd") +
                                        "|TI" + DateTime.Now.ToString("HHmmss") +
                                        "|ST" + Kunde +
                                        "|LI" + Login +
                                        "|PW" + Passwort +
                                        "|");
                    Meldung(this, MeldungsTye.STATUS, "Verbindung hergestellt");
                    return (ssl_ok);
                }
                else
                {
                    if (telanl == TELANL.AS400)
                    {
                        return true;
                    }
                    else
                    {
                        if (telanl == TELANL.NUR_CDR)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Worker thread body; it runs until laeuft becomes false or the thread is aborted.
        /// </summary>
        private void myStartingMethod()
        {
            if (telanl == TELANL.NFON)
            {
                try
                {
                    string instring = "";
                    string rede = "";

                    laeuft = true;
                    // Each pass either reads what is waiting or, when nothing is waiting, sends at
                    // most one queued telegram, then sleeps 10 ms in finally, so a steady stream
                    // of incoming data delays sending.
                    while (laeuft)
                    {
                        try
                        {
                            // Refreshed every pass so sendCommand on other threads sees the
                            // current socket state.
                            IsConnectet = socket.IsConnected;
                            if (socket.IsConnected)
                            {
                                gemeldet = false;
                                if (socket.PollDataAvailable()==true)
                                {
                                    // Lets ReceiveString stop after one second without new data
                                    // instead of waiting longer.
                                    socket.MaxReadIdleMs = 1000;
                                    instring = socket.ReceiveString();
                                    if (instring != null)
                                    {
                                        int pos = 0;
                                        // Scans the received text for STX…ETX frames from pos
                                        // onward. Example: "<STX>LA|X|<ETX><STX>AB|<ETX>" gives
                                        // anfang 0 and ende 6, so rede is "LA|X|" and pos becomes
                                        // 7; the next pass finds the second frame, then no further
                                        // ETX is found and the loop breaks.
                                        while (pos < instring.Length)
                                        {
                                            try
                                            {
                                                int anfang;
                                                int ende;
                                                anfang = instring.IndexOf((char)STX, pos);
                                                ende = instring.IndexOf((char)ETX, pos);
                                                // IndexOf returns -1 when no ETX follows, and -1 <
                                                // pos ends the scan.
                                                if (ende < pos)
                                                {
                                                    break;
                                                }
                                                rede = "";
                                                // Text is taken only when an STX precedes the ETX;
                                                // otherwise rede stays empty, pos still moves past
                                                // the ETX and nothing is processed.
                                                if (anfang > -1 && ende > anfang)
                                                {
                                                    rede = instring.Substring(anfang + 1, ende - (anfang + 1));
                                                };
                                                pos = ende + 1;
                                                if (rede != "")
                                                {
                                                    if (ComandReceived != null)
                                                    {
                                                        // Frames are handed on only while a ComandReceived
                                                        // handler is attached, since non-link records are
                                                        // raised through that event.
                                                        Verarbeiten(rede);
                                                    }
                                                };
                                            }
                                            catch (Exception e)
                                            {
                                                if (Meldung != null)
                                                {
                                                    Meldung(this, MeldungsTye.MELDUNG, e.ToString());
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (Sendeliste.Count > 0 || LinkSendeliste.Count > 0)
                                    {
                                        // Lets SendBytes give up after 2000 ms without progress.
                                        socket.MaxSendIdleMs = 2000;
                                        if (LinkSendeliste.Count > 0)
                                        {
                                            string intosend = LinkSendeliste[0];
                                            byte[] bufs = System.Text.Encoding.UTF8.GetBytes((char)STX + intosend + (char)ETX);
                                            if (socket.SendBytes(bufs) == true)
                                            {
                                                // Logged through OhnePasswort so the login's PW
                                                // field never appears in the message text.
                                                Meldung(this, MeldungsTye.LINK, " > " + OhnePasswort(LinkSendeliste[0]));
                                                // Removed only after SendBytes reported success; a
                                                // failed send leaves the telegram at the head for
                                                // the next pass.
                                                LinkSendeliste.RemoveAt(0);
                                            };
                                        }
                                        else
                                        {
                                            string intosend = Sendeliste[0];
                                            byte[] bufs = System.Text.Encoding.UTF8.GetBytes((char)STX + intosend + (char)ETX);
                                            if (socket.SendBytes(bufs) == true)
                                            {
                                                Meldung(this, MeldungsTye.AUFTRAG, Sendeliste[0]);
                                                // Locked against sendCommand, which adds to the same
                                                // list from other threads.
                                                lock (Sendeliste)
                                                {
                                                    Sendeliste.RemoveAt(0);
                                                }
                                            };
                                        };
                                        LinkLebtZeit = 0;
                                    };
                                };
                                // Counts every connected pass, including reads; only a send resets
                                // it above, so after 3000 passes without a send (at least about 30
                                // s of the 10 ms sleeps) an LA keep-alive is queued.
                                LinkLebtZeit++;
                                if (LinkLebtZeit > 3000)
                                {
                                    LinkSendeliste.Add("LA" +
                                                        "|DA" + DateTime.Now.ToString("yyMMdd") +
                                                        "|TI" + DateTime.Now.ToString("HHmmss") +                                                            
                                                        "|");
                                    LinkLebtZeit = 0;
                                };
                            }
                            else
                            {
                                // The link is no longer considered alive, so the next LA after
                                // reconnecting runs the LC configuration again.
                                LinkLebt = false;
                                if (gemeldet == false)
                                {
                                    Meldung(this, MeldungsTye.STATUS, "Verbindungsfehler");
                                    Meldung(this, MeldungsTye.MELDUNG, "Verbindung unterbrochen.");
                                    gemeldet = true;
                                };
                            };
                        }
                        catch
                        {
                        }
                        finally
                        {
                            Thread.Sleep(10);
                        };
                    }
                }
                catch
                {
                }
            }
            else
            {
                // AS400 mode: waits for the phone system to connect to the listener started in the
                // constructor, then reads one byte at a time and writes queued telegrams to the
                // same stream.
                if (telanl == TELANL.AS400)
                {
                    try
                    {
                        TcpClient Client = null;
                        NetworkStream stream = null;
                        Int32 bytes = 0;
                        // Holds one frame payload; STX is overwritten by the next byte, ETX is
                        // never counted, so the payload always lies in buffer[0..bufferpos).
                        byte[] buffer = new byte[BUFFER_LEN];
                        int bufferpos = 0;

                        if (Meldung != null)
                        {
                            Meldung(this, MeldungsTye.STATUS, "Starte Server");
                        }
                        while (laeuft)
                        {
                            // Polls once a second until a connection is pending, reporting the
                            // wait count each time.
                            while (server.Pending() == false)
                            {
                                Thread.Sleep(1000);
                                wartetimer++;
                                if (Meldung != null)
                                {
                                    Meldung(this, MeldungsTye.STATUS, " warte auf Anforderung (" + wartetimer.ToString() + ") ");
                                }
                            };
                            anforderung = true;
                            wartetimer = 0;

                            while (anforderung)
                            {
                                try
                                {
                                    // A new pending connection while one is open replaces the old
                                    // client: the old one is closed and marked disconnected so the
                                    // code below accepts the new one.
                                    if (server.Pending() == true)
                                    {
                                        if (IsConnectet)
                                        {
                                            if (Client != null)
                                            {
                                                Client.Close();
                                            }
                                            if (Meldung != null)
                                            {
                                                Meldung(this, MeldungsTye.STATUS, "TCP getrennt! ");
                                            }
                                            IsConnectet = false;
                                            Thread.Sleep(10);
                                        }
                                    };
                                    if (IsConnectet == false)
                                    {
                                        try
                                        {
                                            // If Accept throws, the error is reported but the code
                                            // below still marks the link connected and queues LS.
                                            Client = server.AcceptTcpClient();
                                        }
                                        catch (System.Exception eve)
                                        {
                                            if (Meldung != null)
                                            {
                                                Meldung(this, MeldungsTye.MELDUNG, eve.ToString());
                                            }
                                        };
                                        IsConnectet = true;
                                        DateTime rightNow = DateTime.Now;
                                        // Opens the link from this side; the peer's answers (LD,
                                        // LR, LA) are handled in Verarbeiten.
                                        LinkSendeliste.Add("LS" +
                                                            "|DA" + rightNow.ToString("yyMMdd") +
                                                            "|TI" + rightNow.ToString("HHmmss") +
                                                            "|");
                                        if (Meldung != null)
                                        {
                                            Meldung(this, MeldungsTye.MELDUNG, Client.Client.RemoteEndPoint.ToString() + " OK");
                                        }
                                        stream = Client.GetStream();
                                    }
                                    else
                                    {
                                        if (stream.DataAvailable == true)
                                        {
                                            // Keeps the write position inside the buffer before
                                            // each single-byte Read.
                                            bufferpos = bufferpos % buffer.Length;
                                            bytes = stream.Read(buffer, bufferpos, 1);
                                            if (bytes > 0)
                                            {
                                                switch (buffer[bufferpos])
                                                {
                                                    // Decodes the payload collected since the last STX.
                                                    // Example: bytes STX, 'L', 'A', '|', ETX leave
                                                    // bufferpos at 3 when ETX arrives, so "LA|" is
                                                    // processed. bufferpos is not reset here, the next
                                                    // STX does that.
                                                    case ETX:
                                                        {
                                                            Verarbeiten(System.Text.Encoding.UTF8.GetString(buffer, 0, bufferpos));
                                                            timer = 0;
                                                            break;
                                                        }
                                                    // The STX byte was written at bufferpos; resetting
                                                    // to 0 lets the next byte overwrite it, so it never
                                                    // becomes part of the payload.
                                                    case STX:
                                                        {
                                                            bufferpos = 0;
                                                            break;
                                                        }
                                                    default:
                                                        {
                                                            bufferpos++;
                                                            // A frame longer than BUFFER_LEN is reported and
                                                            // writing starts over at 0, so its leading part is
                                                            // lost.
                                                            if (bufferpos >= BUFFER_LEN)
                                                            {
                                                                if (Meldung != null)
                                                                {
                                                                    Meldung(this, MeldungsTye.MELDUNG, "empfangener String ist zu lange.!");
                                                                }
                                                                bufferpos = 0;
                                                            }
                                                            break;
                                                        }
                                                }
                                            }
                                        }
                                        // At most one telegram per pass, link telegrams first; the
                                        // head is removed only after Write returned without an
                                        // exception.
                                        if (Sendeliste.Count > 0 || LinkSendeliste.Count > 0)
                                        {
                                            byte[] msg;
                                            if (LinkSendeliste.Count > 0)
                                            {
                                                msg = System.Text.Encoding.UTF8.GetBytes(string.Concat((char)STX, LinkSendeliste[0], (char)ETX));

                                            }
                                            else
                                            {
                                                msg = System.Text.Encoding.UTF8.GetBytes(string.Concat((char)STX, Sendeliste[0], (char)ETX));
                                            };
                                            msg[0] = STX;
                                            msg[msg.Length - 1] = ETX;
                                            try
                                            {
                                                stream.Write(msg, 0, msg.Length);
                                                if (LinkSendeliste.Count > 0)
                                                {
                                                    if (Meldung != null)
                                                    {
                                                        Meldung(this, MeldungsTye.LINK, " > " + LinkSendeliste[0]);
                                                    }
                                                    LinkSendeliste.RemoveAt(0);
                                                }
                                                else
                                                {
                                                    if (Meldung != null)
                                                    {
                                                        Meldung(this, MeldungsTye.AUFTRAG, Sendeliste[0]);
                                                    }
                                                    lock (Sendeliste)
                                                    {
                                                        Sendeliste.RemoveAt(0);
                                                    }
                                                };
                                                timer = 0;
                                            }
                                            catch
                                            {
                                                // The first failed write only marks the link dead
                                                // and keeps the telegram queued; a second failure,
                                                // with LinkLebt already false, closes the client and
                                                // leaves the inner loop so the outer loop waits for
                                                // a new connection.
                                                if (LinkLebt)
                                                {
                                                    if (Meldung != null)
                                                    {
                                                        string clientName = Client.ToString();
                                                        Meldung(this, MeldungsTye.MELDUNG, " Fehler beim Senden an " + clientName);
                                                        Meldung(this, MeldungsTye.STATUS, "Verbindungsfehler");
                                                    }
                                                    LinkLebt = false;
                                                }
                                                else
                                                {
                                                    if (Client != null)
                                                    {
                                                        Client.Close();
                                                    }
                                                    if (Meldung != null)
                                                    {
                                                        Meldung(this, MeldungsTye.MELDUNG, " Verbindung geschlossen. " + myTcpAdress.ToString());
                                                    }
                                                    IsConnectet = false;
                                                    anforderung = false;
                                                    Thread.Sleep(1000);
                                                };
                                            }
                                        };
                                        // The 10 ms sleep makes timer roughly time-based: 35000
                                        // passes are at least about 350 s, after which an LA is
                                        // queued to provoke an answer.
                                        Thread.Sleep(10);
                                        timer++;
                                        if (timer > 35000)
                                        {
                                            timer = 0;
                                            LinkSendeliste.Add("LA" +
                                                                "|DA" + DateTime.Now.ToString("yyMMdd") +
                                                                "|TI" + DateTime.Now.ToString("HHmmss") +
                                                                 "|");
                                            Meldung(this, MeldungsTye.MELDUNG, "kein Link Alive seit mehr als 5 Minuten empfangen");
                                        }
                                    };
                                }
                                catch (System.Exception i)
                                {
                                    if (Meldung != null)
                                    {
                                        Meldung(this, MeldungsTye.MELDUNG, i.ToString());
                                    }
                                }
                            }
                        }
                        // Reached only once laeuft is false; releases the client and the listener.
                        try
                        {
                            if (Client != null)
                            {
                                Client.Close();
                            }
                            if (server != null)
                            {
                                server.Stop();
                            }
                        }
                        catch (System.Exception m)
                        {
                            if (Meldung != null)
                            {
                                Meldung(this, MeldungsTye.MELDUNG, m.ToString());
                            }
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Replaces the value of the PW field with "***" for logging. Example: "LS|LIa|PWxyz|" has
        /// "|PW" at index 6 and the next '|' at 11, giving "LS|LIa|PW***|"; with no later '|' the
        /// rest is dropped, and a text without "|PW" comes back unchanged.
        /// </summary>
        private static string OhnePasswort(string telegramm)
        {
            int pos = telegramm.IndexOf("|PW");
            if (pos < 0)
            {
                return telegramm;
            }
            int ende = telegramm.IndexOf('|', pos + 3);
            return telegramm.Substring(0, pos + 3) + "***" + (ende < 0 ? "" : telegramm.Substring(ende));
        }

        /// <summary>
        /// Queues a command for the worker thread and returns true; it does not wait for the send.
        /// It throws when no connection is marked open, and in NUR_CDR mode it accepts and discards
        /// everything.
        /// </summary>
        public bool sendCommand(string was)
        {
            if (telanl == TELANL.NUR_CDR)
            {
                return true;
            };
            if (IsConnectet)
            {
                lock (Sendeliste)
                {
                    Sendeliste.Add(was);
                }
            }
            else
            {
                throw new System.Exception(" Verbindung zur TelAnlage ist unterbrochen .!");
            };
            return true;
        }

        /// <summary>
        /// Searches the record definitions received via LR. With Para null it reports whether any
        /// entry starts with the record id Rec; otherwise it also needs Para among the
        /// two-character field ids that start at index 5 of that entry. Example: an LR telegram
        /// "LR|RILC|FLA0A1|" is stored as "LC|FLA0A1", so "A0" is found at index 5 and "A1" at 7.
        /// An entry too short for a Substring throws, which the catch turns into false.
        /// </summary>
        private bool PrPara(string Rec, string Para)
        {
            try
            {
                for (int i = 0; i < Befehlsliste.Count; i++)
                {
                    if (Befehlsliste[i].Substring(0, 2) == Rec)
                    {
                        if (Para == null)
                        {
                            return true;
                        }
                        else
                        {
                            for (int j = 5; j < Befehlsliste[i].Length; j = j + 2)
                            {
                                if (Befehlsliste[i].Substring(j, 2) == Para)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Handles one frame's text: the last character is cut off, which for a record ending in
        /// '|' removes the closing separator so Split yields no empty last field, and the first
        /// field selects the record type. Link records are answered by queueing telegrams in
        /// LinkSendeliste; every other record goes to the ComandReceived handlers.
        /// </summary>
        private void Verarbeiten(string indata)
        {
            string satz;

            satz = indata.Substring(0, indata.Length - 1);
            string[] instring = satz.Split('|');
            DateTime rightNow = DateTime.Now;

            switch (instring[0])
            {
                case "LD":
                    {
                        Meldung(this, MeldungsTye.LINK, " < " + indata);
                        AppliInf.DA = Pharse(instring, "DA");
                        AppliInf.TI = Pharse(instring, "TI");
                        AppliInf.IF = Pharse(instring, "IF");
                        AppliInf.Vers = Pharse(instring, "V#");
                        AppliInf.RT = Pharse(instring, "RT");
                        AppliInf.RL = Pharse(instring, "RL");
                        Meldung(this, MeldungsTye.MELDUNG, Pharse(instring, "IF") + " " + Pharse(instring, "RT") + " " + Pharse(instring, "V#"));
                        // The definitions that follow in LR records rebuild the list, so the old
                        // ones are dropped when a new LD arrives.
                        Befehlsliste.Clear();
                        break;
                    };
                case "LR":
                    {
                        Meldung(this, MeldungsTye.LINK, " < " + indata);
                        if (Pharse(instring, "RI") != "")
                        {
                            // Substring(5) drops the "LR|RI" prefix and keeps the record
                            // definition in the layout PrPara expects.
                            Befehlsliste.Add(satz.Substring(5));
                        }
                        break;
                    }
                case "LA":
                    {
                        Meldung(this, MeldungsTye.LINK, " < " + indata);
                        // Every LA is answered with an LA carrying the current date and time.
                        LinkSendeliste.Add("LA" +
                                            "|DA" + rightNow.ToString("yyMMdd") +
                                            "|TI" + rightNow.ToString("HHmmss") +                                            
                                            "|");
                        // The LC configuration is sent only on the first LA after the link was
                        // down and only if an LC definition was received; it includes just the
                        // fields that definition names, in a fixed order.
                        if (LinkLebt == false && PrPara("LC", null))
                        {
                            string merk;
                            merk = "LC";
                            if (PrPara("LC", "A0"))
                            {
                                merk = merk + "|A0";
                            };
                            if (PrPara("LC", "A1"))
                            {
                                merk = merk + "|A1" + AppliName;
                            };
                            if (PrPara("LC", "A2"))
                            {
                                merk = merk + "|A2" + AppliVersion;
                            };
                            if (PrPara("LC", "A3"))
                            {
                                merk = merk + "|A3" + AppliCopyr;
                            };
                            if (PrPara("LC", "PH"))
                            {
                                merk = merk + "|PH";
                            };
                            if (PrPara("LC", "RP"))
                            {
                                merk = merk + "|RP";
                            };
                            LinkSendeliste.Add(merk + "|");
                        };
                        LinkLebt = true;
                        Meldung(this, MeldungsTye.MELDUNG, " Link konfiguriert alles OK!");
                        Meldung(this, MeldungsTye.STATUS, "OK");
                        break;
                    }
                case "LS":
                    {
                        Meldung(this, MeldungsTye.LINK, " < " + indata);
                        if (LinkLebt == false)
                        {
                            // While the link is not yet alive an LS is answered with LS, which
                            // restarts the setup; once alive it is answered with LA.
                            LinkSendeliste.Add("LS" +
                                                "|DA" + rightNow.ToString("yyMMdd") +
                                                "|TI" + rightNow.ToString("HHmmss") +
                                                "|");
                        }
                        else
                        {
                            LinkSendeliste.Add("LA" +
                                                "|DA" + rightNow.ToString("yyMMdd") +
                                                "|TI" + rightNow.ToString("HHmmss") +
                                                "|");
                        };
                        break;
                    }
                case "LE":
                    {
                        Meldung(this, MeldungsTye.LINK, " < " + indata);
                        // DA, TI and RL keep their last values; only these three fields are
                        // cleared.
                        AppliInf.IF = "";
                        AppliInf.Vers = "";
                        AppliInf.RT = "";
                        LinkLebt = false;
                        Meldung(this, MeldungsTye.MELDUNG, " Link von Telanlage beendet");
                        break;
                    }

                default:
                    {
                        Meldung(this, MeldungsTye.EMPFANG, indata);
                        // Passes the whole frame text, including the last character that was cut
                        // off for parsing.
                        ComandReceived(this, indata);
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns a copy of the struct, so later updates from LD or LE do not show up in an
        /// already returned value.
        /// </summary>
        public AppliInfo getAppliInfo()
        {
            return AppliInf;
        }

        /// <summary>
        /// Returns the rest of the first field whose first two characters match Was, compared
        /// case-insensitively, or "" when no field matches. Example: in ["LD", "IFPB", "RT4"]
        /// looking for "rt" returns "4". Fields shorter than two characters are skipped.
        /// </summary>
        private string Pharse(string[] Wo, string Was)
        {
            for (int i = 0; i < Wo.Length; i++)
            {
                if (Wo[i].Length >= 2 && Wo[i].Substring(0, 2).ToUpper() == Was.ToUpper())
                {
                    return Wo[i].Substring(2);
                };
            };
            return "";
        }
    }
}
