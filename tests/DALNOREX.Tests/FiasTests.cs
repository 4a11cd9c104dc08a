/*
 * Exercises the FIAS hotel interface over a loopback TCP socket and also calls the CIL converter
 * directly. StarteLink opens the main window with FIAS enabled, connects as the PBX side, runs the
 * link handshake and returns a send delegate. A background thread puts every record the program
 * frames between STX and ETX into a shared queue, and Naechster takes records from it one at a
 * time. The link tests then queue orders or send postings and check the records, rows and log
 * lines that result; the CIL tests check fixed column positions of the converted lines.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace DALNOREX.Tests
{
    public class FiasTests
    {
        /// <summary>
        /// Starts the window with the FIAS link (AS400: the program is the server) and connects
        /// as the PBX, which asks for the given record types; returns once the link is up.
        /// </summary>
        private static DALNOREX_Mainform StarteLink(Datenbank db, BlockingCollection<string> empfangen, out Action<string> sende, params string[] satzarten)
        {
            // Conf is static and shared by every test, so the link settings are set before the
            // window is created; IG_BEF_PORT, a fresh port from FreierPort, is the port the
            // program listens on for this link.
            DALNOREX_Mainform.Conf.FIAS = true;
            DALNOREX_Mainform.Conf.telanl = Fias.Fias.TELANL.AS400;
            DALNOREX_Mainform.Conf.EIGENE_ADRESSE = "127.0.0.1";
            DALNOREX_Mainform.Conf.IG_BEF_PORT = Datenbank.FreierPort();
            DALNOREX_Mainform.Conf.LinkDatenAnz = true;
            DALNOREX_Mainform fenster = db.Fenster();
            fenster.Show();
            NetworkStream stream = new TcpClient("127.0.0.1", DALNOREX_Mainform.Conf.IG_BEF_PORT).GetStream();
            // Each record goes out as STX, text, ETX; the count satz.Length + 2 matches because
            // ASCII encoding gives one byte per character.
            sende = satz => stream.Write(Encoding.ASCII.GetBytes("\x02" + satz + "\x03"), 0, satz.Length + 2);
            new Thread(() =>
            {
                List<byte> satz = new List<byte>();
                int zeichen;
                // ETX (3) completes a record and STX (2) is dropped; the loop runs until the
                // stream ends.
                while ((zeichen = stream.ReadByte()) >= 0)
                {
                    if (zeichen == 3)
                    {
                        // Decoding as UTF-8 is what lets the check-in test compare the name
                        // "Müller" with its umlaut.
                        empfangen.Add(Encoding.UTF8.GetString(satz.ToArray()));
                        satz.Clear();
                    }
                    else if (zeichen != 2)
                    {
                        satz.Add((byte)zeichen);
                    }
                }
            }) { IsBackground = true }.Start();
            // The program, as server, opens with LS; the PBX side answers with LD, one LR per
            // requested record type and LA, and the program must reply with LA before TelOK turns
            // true.
            Assert.StartsWith("LS|", Naechster(empfangen));
            sende("LD|DA261214|TI103000|V#1.0|IFTEST|");
            foreach (string art in satzarten)
            {
                sende("LR|RI" + art + "|");
            }
            sende("LA|DA261214|TI103000|");
            Assert.StartsWith("LA|", Naechster(empfangen));
            Assert.True(Datenbank.Warte(() => DALNOREX_Mainform.TelOK));
            return fenster;
        }

        private static string Naechster(BlockingCollection<string> empfangen)
        {
            string satz = null;
            // satz stays null if TryTake never succeeds, so the caller's assertion on the result
            // fails.
            Datenbank.Warte(() => empfangen.TryTake(out satz));
            return satz;
        }

        [Fact]
        public void LinkKommtHochUndAuftraegeGehenAlsFiasSaetzeHinaus()
        {
            using (Datenbank db = new Datenbank())
            {
                BlockingCollection<string> empfangen = new BlockingCollection<string>();
                Action<string> sende;
                using (DALNOREX_Mainform fenster = StarteLink(db, empfangen, out sende, "GI|FLRNGN"))
                {
                    Telefon telefon = new Telefon();
                    telefon.TelCheckIn(101, "Müller", true, true, true, 6);
                    // Only GI with RN and GN was requested, so both check-ins become GI records,
                    // the empty name going out as "Zimmer", while the check-out (GO) is rejected
                    // in the log.
                    telefon.TelCheckIn(102, "", true, true, true, 6);
                    telefon.TelCheckOut(101);

                    Assert.Equal("GI|RN101|GNMüller|", Naechster(empfangen));
                    Assert.Equal("GI|RN102|GNZimmer|", Naechster(empfangen));
                    Assert.True(Datenbank.Warte(() => db.Log.Contains("GO dieser Recordtype wird nicht unterstüzt.")));
                    Assert.True(Datenbank.Warte(() => db.Lese("SELECT * FROM TabAuftraege").Count == 0));
                    Assert.Contains(" Link konfiguriert alles OK!", db.Log);
                    // Closing the window ends the link with an LE record.
                    fenster.Close();
                    Assert.StartsWith("LE|", Naechster(empfangen));
                }
            }
        }

        [Fact]
        public void BuchungenWeckrufeUndZimmerzustaendeWerdenGebucht()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 1.0);
                DALNOREX_Mainform.Conf.KostenPP = 0.06;
                BlockingCollection<string> empfangen = new BlockingCollection<string>();
                Action<string> sende;
                using (DALNOREX_Mainform fenster = StarteLink(db, empfangen, out sende, "PS|FLRNDATIDUTA", "WR|FLRNTI", "RE|FLRNRS"))
                {
                    // The asserted 2 units match TA1200 / 10000 = 0.12 divided by KostenPP 0.06; 2
                    // × 0.22 gives Kosten 0,44 and the extension total goes from 1.0 to 1.44.
                    // DA261214 TI103000 becomes 14.12.2026 10:30.
                    sende("PS|RN101|DA261214|TI103000|DU60|TA1200|");
                    Assert.True(Datenbank.Warte(() => db.Lese("SELECT * FROM TabelleGsp").Count == 1));
                    var gespraech = db.Lese("SELECT * FROM TabelleGsp").Single();
                    Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), Convert.ToDateTime(gespraech["Wann"]));
                    Assert.Equal("0,44", gespraech["Kosten"]);
                    Assert.True(Datenbank.Warte(() => (long)db.Lese("SELECT Einheiten FROM TabelleNst").Single()["Einheiten"] == 2));
                    Assert.Equal(1.44, (double)db.Lese("SELECT GesKosten FROM TabelleNst").Single()["GesKosten"], 6);

                    sende("WR|RN101|TI063000|");
                    Assert.True(Datenbank.Warte(() => "06:30:00".Equals(db.Lese("SELECT Weckzeit FROM TabelleNst").Single()["Weckzeit"])));
                    Assert.Equal(true, db.Lese("SELECT W_Aktuell FROM TabelleNst").Single()["W_Aktuell"]);

                    // RS2 in a room equipment record sets the room state "geprüft".
                    sende("RE|RN101|RS2|");
                    Assert.True(Datenbank.Warte(() => "geprüft".Equals(db.Lese("SELECT ZiZustand FROM TabelleNst").Single()["ZiZustand"])));
                    fenster.Close();
                }
            }
        }

        [Fact]
        public void NachCilSetztBuchungInCil2Spalten()
        {
            List<string> befehle = new List<string> { "PS|FLRNDATIDUTAMP" };
            CilVonNach.CilVonNach cil = new CilVonNach.CilVonNach(ref befehle, CilVonNach.CilVonNach.CilType.CIL2);
            List<string> gesendet = new List<string>();
            cil.sendComand += (sender, satz) => gesendet.Add(satz);

            // TA1300 / 10000 = 0.13, and 0.13 / 0.06 = 2.17 is counted as 3 units (0003) with cost
            // 0,13; from column 7 the line holds date, time, room and the duration 00060.
            string zeile = cil.NachCil("PS|RN101|DA261214|TI103000|DU60|TA1300|", true, true, 0.06, 10000);
            Assert.Equal("00", zeile.Substring(0, 2));
            Assert.Equal("261214 1030 101  00060 0003", zeile.Substring(7, 27));
            Assert.Equal("0,13", zeile.Substring(91, 11).Trim());

            // Without DU but with MP5, the units come from the pulses: 5 × 0.06 gives 0,30, and
            // TA9999 does not enter the cost.
            zeile = cil.NachCil("PS|RN102|DA261214|TI103000|MP5|TA9999|", true, true, 0.06, 10000);
            Assert.Equal("102  00001 0005", zeile.Substring(19, 15));
            Assert.Equal("0,30", zeile.Substring(91, 11).Trim());
            // 5800 / 10000 = 0.58, and 0.58 / 0.29 is exactly 2 units.
            Assert.Equal("0002", cil.NachCil("PS|RN103|DA261214|TI103000|DU60|TA5800|", true, true, 0.29, 10000).Substring(30, 4));
            Assert.Empty(gesendet);
            // A record type outside the configured list yields "ERROR 3", and NachCil raises no
            // sendComand.
            Assert.Equal("ERROR 3", cil.NachCil("XX|RN101|", true, true, 0.06, 10000));
        }

        [Fact]
        public void VonCilNachFiasSendetCheckInMitUmgewandeltenUmlauten()
        {
            List<string> befehle = new List<string> { "GI|FLRNGN" };
            CilVonNach.CilVonNach cil = new CilVonNach.CilVonNach(ref befehle, CilVonNach.CilVonNach.CilType.CIL2);
            List<string> gesendet = new List<string>();
            cil.sendComand += (sender, satz) => gesendet.Add(satz);

            // Builds a fixed-width hotel check-in line: a 19-wide header, a 4-wide room, a 35-wide
            // name, two dates, 006, 1 and 0.
            string satzVomHotel = string.Format("{0,-19}{1,-4} {2,-35} {3} {4} {5:000} {6} {7} ", "61 001 261214 1030", 101, "Müller", "261231", "270102", 6, 1, 0);
            string zeile = cil.vonCilNachFias(satzVomHotel);
            // The GI record goes out through sendComand with "ü" turned into "u"; the returned
            // line starts with "10 " and carries the converted name in the 35 columns from 24.
            Assert.Equal(new[] { "GI|RN101|GNMuller|" }, gesendet);
            Assert.StartsWith("10 ", zeile);
            Assert.Equal("Muller", zeile.Substring(24, 35).Trim());
        }
    }
}
