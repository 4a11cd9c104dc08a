using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DALNOREX.Tests
{
    /// <summary>
    /// BusinessPhoneClass as the window drives it, over the serial stand-in; the test plays the
    /// PBX behind the serial device server.
    /// </summary>
    public class BusinessPhoneTests
    {
        private const byte STX = 0x02, ETX = 0x03, ENQ = 0x05, ACK = 0x06, NACK = 0x15;

        /// <summary>
        /// The checksum byte starts at pruefsummeDazu and is XORed with every byte from the text
        /// through ETX, but not with STX. A nonzero start gives a deliberately wrong sum: for text
        /// "A" the frame is 02 41 03 42, since 0x41 ^ 0x03 = 0x42.
        /// </summary>
        private static byte[] Rahmen(string text, byte pruefsummeDazu = 0)
        {
            byte[] rahmen = new byte[text.Length + 3];
            rahmen[0] = STX;
            Encoding.ASCII.GetBytes(text).CopyTo(rahmen, 1);
            rahmen[text.Length + 1] = ETX;
            rahmen[text.Length + 2] = pruefsummeDazu;
            for (int i = 1; i < rahmen.Length - 1; i++)
            {
                rahmen[text.Length + 2] ^= rahmen[i];
            }
            return rahmen;
        }

        /// <summary>
        /// Runs the class once a tick until the PBX side is done; the PBX side gets the stream of
        /// the serial device server's one connection.
        /// </summary>
        private static T Verbindung<T>(Func<NetworkStream, T> anlage)
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            DALNOREX_Mainform.Conf.Comport = "127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
            DALNOREX_Mainform.Conf.SendeT = 0;
            DALNOREX_Mainform.Conf.WarteAufDaten = 1;
            BusinessPhoneClass businessPhone = new BusinessPhoneClass(DALNOREX_Mainform.Conf.Comport);
            Task<T> seite = Task.Run(() =>
            {
                NetworkStream stream = server.AcceptTcpClient().GetStream();
                // Without this timeout a PBX read that never gets a byte would hang. With it the
                // read throws after 10 s, the task faults, and the test fails instead of blocking.
                stream.ReadTimeout = 10000;
                return anlage(stream);
            });
            // Warte runs one alle_MS_Sec tick about every 20 ms while the PBX task runs. A false
            // result after 15 s fails the test.
            Assert.True(Datenbank.Warte(() => seite.IsCompleted, () => businessPhone.alle_MS_Sec()));
            // Extra ticks let the class handle bytes the PBX side wrote just before it returned,
            // such as the closing ACK in the check-in test, before the test inspects the database.
            for (int i = 0; i < 5; i++)
            {
                businessPhone.alle_MS_Sec();
            }
            server.Stop();
            // Result rethrows any assertion that failed inside the PBX task, wrapped in an
            // AggregateException, so such failures also fail the test.
            return seite.Result;
        }

        /// <summary>
        /// Answers the poll with 't', then sends each record on the next NACK and collects the
        /// class's answer to it.
        /// </summary>
        private static string Saetze(params byte[][] rahmen)
        {
            return Verbindung(stream =>
            {
                // The class must open with a 'T' poll; the 't' reply tells it a record is waiting,
                // after which it asks for every record with NACK.
                Assert.Equal('T', stream.ReadByte());
                stream.WriteByte((byte)'t');
                string antworten = "";
                foreach (byte[] satz in rahmen)
                {
                    Assert.Equal(NACK, stream.ReadByte());
                    stream.Write(satz, 0, satz.Length);
                    // Any byte other than ACK counts as NACK, including -1 when the stream has
                    // ended.
                    antworten += stream.ReadByte() == ACK ? "ACK " : "NACK ";
                }
                return antworten.Trim();
            });
        }

        /// <summary>
        /// A call record of the long form (cost 1.10 at 91) without units, cut or padded to the
        /// given length.
        /// </summary>
        private static string LangerSatz(int laenge)
        {
            // The text is padded to 91 characters and the 11-character cost is appended, giving
            // 102 characters. At a length of 110 the cost stays whole with 8 trailing spaces. At
            // 98 the string is cut after 7 of the cost's leading spaces, so the cost field holds
            // only blanks.
            return ("00 002 261214 1031 101  00045 0000      06649876543".PadRight(91) + "       1.10").PadRight(laenge).Substring(0, laenge);
        }

        [Fact]
        public void GespraechWirdGebuchtUndNeueNebenstelleAngelegt()
        {
            using (Datenbank db = new Datenbank())
            {
                // No extension exists beforehand, so the Single query below shows that the class
                // created exactly one row for 101.
                Assert.Equal("ACK ACK", Saetze(Rahmen("00 001 261214 1030 101  00130 0005 06641234567         "), Rahmen(LangerSatz(110))));

                var gespraeche = db.Lese("SELECT * FROM TabelleGsp ORDER BY ID");
                var gespraech = gespraeche[0];
                Assert.Equal(101L, gespraech["Nst"]);
                // The asserted values follow from the record: 261214 becomes 14 Dec 2026 and 1030
                // becomes 10:30, while 00130 is later stored as the text "0:01:30 ".
                Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), Convert.ToDateTime(gespraech["Wann"]));
                Assert.Equal("0:01:30 ", gespraech["Dauer"]);
                Assert.Equal("06641234567", gespraech["Rufnummer"].ToString().Trim());
                // Kosten is stored as text with a decimal comma, not as a number.
                Assert.Equal("1,10", gespraech["Kosten"]);
                Assert.Equal("3,96", gespraeche[1]["Kosten"]);
                var nst = db.Lese("SELECT * FROM TabelleNst").Single();
                Assert.Equal("Zimmer", nst["Name"]);
                Assert.Equal(0.22, nst["KostenPP"]);
                // The totals agree with each other: 23 units at 0.22 each give 5.06, which is the
                // sum of the two calls, 1.10 + 3.96.
                Assert.Equal(5.06, (double)nst["GesKosten"], 6);
                Assert.Equal(23L, nst["Einheiten"]);
                Assert.Equal(true, nst["Gast"]);
                Assert.True(DALNOREX_Mainform.TelOK);
                Assert.Contains("bei ausgecheckter Nst. 101 sind Kosten angefallen.", db.Log);
            }
        }

        [Fact]
        public void WeckrufUndZimmerzustandWerdenGespeichert()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(102, 0.22, 0);
                string kopf = "40 002 261214 1031 102 ";
                string zustand = "50 003 261214 1032 102 ";
                // Each record is padded so that its payload sits at a fixed column: the wake time
                // 0630 at 87 and the state 0002 at 82.
                Assert.Equal("ACK ACK", Saetze(Rahmen(kopf.PadRight(87) + "0630 0 "), Rahmen(zustand.PadRight(82) + "0002 ")));

                var nst = db.Lese("SELECT * FROM TabelleNst").Single();
                // Only hour and minute are compared, because the stored value is a full date and
                // time.
                Assert.Equal("06:30", Convert.ToDateTime(nst["Weckzeit"]).ToString("HH:mm"));
                Assert.StartsWith("Weckruf gesetzt durch Gast um ", nst["WR_Meldung"].ToString());
                Assert.Equal(true, nst["W_Aktuell"]);
                Assert.Equal("geprüft", nst["ZiZustand"]);
            }
        }

        [Fact]
        public void FalschePruefsummeUndUnlesbarerKopfWerdenAbgelehnt()
        {
            using (Datenbank db = new Datenbank())
            {
                string satz = "00 001 261214 1030 101  00130 0005 06641234567         ";
                // Three separate rejections are checked: a checksum spoiled with 0x55, an unknown
                // type "XX" in place of 00, and a long record cut to 98 characters so its cost is
                // blank.
                Assert.Equal("NACK NACK NACK", Saetze(Rahmen(satz, 0x55), Rahmen("XX" + satz.Substring(2)), Rahmen(LangerSatz(98))));

                Assert.Empty(db.Lese("SELECT * FROM TabelleGsp"));
                Assert.Contains("Fehler beim umwandeln Satztyp.", db.Log);
                Assert.Contains("Fehler beim umwandeln Kosten", db.Log);
            }
        }

        [Fact]
        public void CheckInAuftragWirdGerahmtGesendetUndGeloescht()
        {
            using (Datenbank db = new Datenbank())
            {
                // A type-63 job with empty fields is queued ahead of the check-in. The assertions
                // at the end expect the table to be empty and a faulty record to be logged as
                // deleted.
                db.Ausfuehren("INSERT INTO TabAuftraege (Typ, Nst, GastName, W_Zeit) VALUES (63, 101, '', '')");
                new Telefon().TelCheckIn(101, "Müller", true, true, true, 6);
                byte[] auftrag = Verbindung(stream =>
                {
                    int zeichen;
                    // Every 'T' poll is answered with 'T' until the class sends ENQ to announce
                    // its order.
                    while ((zeichen = stream.ReadByte()) == 'T')
                    {
                        stream.WriteByte((byte)'T');
                    }
                    Assert.Equal(ENQ, zeichen);
                    stream.WriteByte(ACK);
                    byte[] puffer = new byte[256];
                    int laenge = 0;
                    // A read may return only part of the frame, so reading goes on until the byte
                    // before the last is ETX, meaning the frame and its checksum byte have both
                    // arrived.
                    while (laenge < 2 || puffer[laenge - 2] != ETX)
                    {
                        laenge += stream.Read(puffer, laenge, puffer.Length - laenge);
                    }
                    stream.WriteByte(ACK);
                    return puffer.Take(laenge).ToArray();
                });

                Assert.Equal(STX, auftrag[0]);
                byte pruefsumme = 0;
                for (int i = 1; i < auftrag.Length - 1; i++)
                {
                    pruefsumme ^= auftrag[i];
                }
                Assert.Equal(pruefsumme, auftrag[auftrag.Length - 1]);
                string text = Encoding.GetEncoding(28591).GetString(auftrag, 1, auftrag.Length - 3);
                Assert.StartsWith("61 ", text);
                // Characters 19 to 29 of the order text hold the extension followed by the guest
                // name.
                Assert.Equal("101  M\u0081ller", text.Substring(19, 11));
                Assert.EndsWith(" 006 0 0 ", text);
                Assert.True(Datenbank.Warte(() => db.Lese("SELECT * FROM TabAuftraege").Count == 0));
                Assert.Contains("Fehlerhaften Datensatz gelöscht aus Auftragsdatei", db.Log);
            }
        }
    }
}
