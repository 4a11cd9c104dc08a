/*
 * Plays the telephone system in two ways. The first test listens on the command port, logs the
 * program in through user and password prompts, echoes each command with a reply and collects
 * every line, so the login sequence and the queued orders can be compared afterwards. The second
 * test opens the main window and writes call records, an alarm and a wake-up message into its
 * call-data port. Zeile reads one line up to a carriage return and Schreibe writes plain ASCII.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DALNOREX.Tests
{
    public class IntelliGateTests
    {
        private static string Zeile(NetworkStream stream)
        {
            StringBuilder zeile = new StringBuilder();
            int zeichen;
            // Stops at CR without consuming a following LF, which then begins the next line read.
            while ((zeichen = stream.ReadByte()) != '\r')
            {
                zeile.Append((char)zeichen);
            }
            return zeile.ToString();
        }

        private static void Schreibe(NetworkStream stream, string text)
        {
            stream.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
        }

        [Fact]
        public void BefehlsportAnmeldenAuftraegeSendenUndTelefonzustandBuchen()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 0);
                // Port 0 lets the system choose a free loopback port, which becomes IG_BEF_PORT.
                TcpListener anlage = new TcpListener(IPAddress.Loopback, 0);
                anlage.Start();
                DALNOREX_Mainform.Conf.IG_ADRESS = "localhost";
                DALNOREX_Mainform.Conf.IG_BEF_PORT = ((IPEndPoint)anlage.LocalEndpoint).Port;
                DALNOREX_Mainform.Conf.Password = "geheim";
                DALNOREX_Mainform.Conf.GspDatenAnz = true;
                // These calls queue orders before any connection exists; they only go out after
                // the program has logged in.
                new Telefon().TelCheckOut(101);
                new Telefon().GetPhoneState(101);
                Task<List<string>> seite = Task.Run(() =>
                {
                    List<string> empfangen = new List<string>();
                    // Accepts one connection, sends the greeting, discards everything the program
                    // sends up to a 0x01 byte, records the answers to both prompts and finally
                    // sends I0791.
                    Func<byte[], NetworkStream> anmelden = gruss =>
                    {
                        NetworkStream sitzung = anlage.AcceptTcpClient().GetStream();
                        sitzung.ReadTimeout = 10000;
                        sitzung.Write(gruss, 0, gruss.Length);
                        while (sitzung.ReadByte() != 0x01)
                        {
                        }
                        Schreibe(sitzung, "Username:");
                        empfangen.Add(Zeile(sitzung));
                        Schreibe(sitzung, "\r\nPassword:");
                        empfangen.Add(Zeile(sitzung));
                        Schreibe(sitzung, "\r\nI0791");
                        return sitzung;
                    };
                    // The first session greets with telnet negotiation and a long banner and
                    // answers the ready request wrongly; the program logs in again.
                    byte[] telnet = { 0xFF, 0xFB, 0x01 };
                    NetworkStream erste = anmelden(telnet.Concat(Encoding.ASCII.GetBytes(new string('*', 1100) + "\r\n")).ToArray());
                    // The program's empty line is answered with BUSY, so "hotel" and "geheim"
                    // appear twice in the collected lines.
                    Assert.Equal("", Zeile(erste));
                    Schreibe(erste, "BUSY\r\n");
                    NetworkStream stream = anmelden(Encoding.ASCII.GetBytes("\r\n"));
                    // Empty lines get e0; each command is echoed, h4 with e5 and h7 with 1
                    // appended, and the loop ends once an h7 command arrives.
                    while (!empfangen.Last().StartsWith("h7"))
                    {
                        string befehl = Zeile(stream);
                        if (befehl == "")
                        {
                            Schreibe(stream, "e0\r\n");
                            continue;
                        }
                        empfangen.Add(befehl);
                        Schreibe(stream, befehl + (befehl.StartsWith("h7") ? "1" : befehl.StartsWith("h4") ? "e5" : ""));
                    }
                    return empfangen;
                });
                IntelliGate intelliGate = new IntelliGate();
                // The program's side only advances through Alle100ms, which is handed to the wait
                // and called while the condition is polled, up to 30000; the test expects
                // TelZustand "besetzt" after the h7 reply 1.
                Assert.True(Datenbank.Warte(() => seite.IsCompleted && "besetzt".Equals(db.Lese("SELECT TelZustand FROM TabelleNst").Single()["TelZustand"]), () => intelliGate.Alle100ms(), 30000));

                Assert.Equal(new[] { "hotel", "geheim", "hotel", "geheim", "h2\t101\t0", "h4\t101\t0", "h7\t101" }, seite.Result);
                Assert.True(DALNOREX_Mainform.TelOK);
                Assert.Contains("V Version OK, erfolgreich angemeldet!", db.Log);
                // The e5 reply is logged against h4, yet every order still leaves TabAuftraege.
                Assert.Contains("V Fehler Nr. e5 im Auftrag h4\t101\t0", db.Log);
                Assert.Empty(db.Lese("SELECT * FROM TabAuftraege"));
                anlage.Stop();
            }
        }

        private static string Gespraech(string nst, string einheiten = "4")
        {
            // Lays out a 155-character call record: tab at 0, extension from 1, date, time,
            // duration and amount from 28, units from 61 and dialled number from 115.
            char[] zeile = new string(' ', 155).ToCharArray();
            Action<int, string> setze = (stelle, text) => text.CopyTo(0, zeile, stelle, text.Length);
            setze(0, "\t");
            setze(1, nst);
            setze(28, "261214 10:30 00:02:05 0.40");
            setze(61, einheiten);
            setze(115, "06641234567");
            return new string(zeile);
        }

        [Fact]
        public void GespraechsdatenZimmerzustandUndVerpassterWeckrufWerdenGebucht()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 1.0);
                DALNOREX_Mainform.Conf.IG = true;
                DALNOREX_Mainform.Conf.EIGENE_ADRESSE = "127.0.0.1";
                DALNOREX_Mainform.Conf.IG_ADRESS = "127.0.0.1";
                DALNOREX_Mainform.Conf.IG_BEF_PORT = Datenbank.FreierPort();
                DALNOREX_Mainform.Conf.IG_CDR_PORT = Datenbank.FreierPort();
                using (DALNOREX_Mainform fenster = db.Fenster())
                {
                    fenster.Show();
                    NetworkStream cdr = new TcpClient("127.0.0.1", DALNOREX_Mainform.Conf.IG_CDR_PORT).GetStream();
                    // A normal call, one with empty units, one whose extension "1x1" cannot be
                    // converted, user alarm 2 and an unanswered wake-up call at 07:30.
                    foreach (string zeile in new[] { Gespraech("101"), Gespraech("101", ""), Gespraech("1x1"), "12:00 14.12. BENUTZERALARM 2 Nst 101", "12:00 14.12. WECKANRUF UNBEANTWORTET Nst 101 07:30" })
                    {
                        Schreibe(cdr, zeile + "\r\n");
                    }
                    // The wake-up line is sent last, so its log entry and a non-null W_Aktuell
                    // mark the end of processing.
                    Assert.True(Datenbank.Warte(() => db.Log.Contains("Weckruf nicht beantwortet von Nst. 101 um 07:30") && db.Lese("SELECT W_Aktuell FROM TabelleNst").Single()["W_Aktuell"] is bool));

                    var gespraeche = db.Lese("SELECT * FROM TabelleGsp ORDER BY ID");
                    var gespraech = gespraeche[0];
                    // "261214 10:30 00:02:05" becomes 14.12.2026 10:30 and Dauer "0:02:05 "; 4
                    // units × 0.22 give 0,88.
                    Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), Convert.ToDateTime(gespraech["Wann"]));
                    Assert.Equal("0:02:05 ", gespraech["Dauer"]);
                    Assert.Equal("0,88", gespraech["Kosten"]);
                    Assert.Equal("06641234567", gespraech["Rufnummer"]);
                    Assert.Equal("1,54", gespraeche[1]["Kosten"]);
                    Assert.Contains("CDR Fehler beim umwandeln der Nebenstelle. (int)", db.Log);
                    var nst = db.Lese("SELECT * FROM TabelleNst").Single();
                    // 1.0 + 0.88 + 1.54 = 3.42; the "1x1" record adds nothing.
                    Assert.Equal(3.42, (double)nst["GesKosten"], 6);
                    // After the alarm the room state is "geprüft"; the missed wake-up writes
                    // WR_Meldung and clears W_Aktuell.
                    Assert.Equal("geprüft", nst["ZiZustand"]);
                    Assert.Equal("Weckruf Störung (Status = 2) 07:30", nst["WR_Meldung"]);
                    Assert.Equal(false, nst["W_Aktuell"]);
                    fenster.Close();
                }
            }
        }
    }
}
