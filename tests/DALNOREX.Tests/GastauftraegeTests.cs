/*
 * Tests the guest buttons of the main window against the test database. Each handler queues
 * numbered orders in TabAuftraege for the selected extensions and updates the extension's row in
 * TabelleNst. Auftraege renders the queued orders in ID order as "Typ/Para_1" pairs, so a whole
 * batch is compared as one string. Check-in, check-out and the invoice handlers are called
 * directly; the rest go through reflection because they are non-public. The invoice tests read the
 * report text from the preview window or from the printed output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace DALNOREX.Tests
{
    public class GastauftraegeTests
    {
        private static string Auftraege(Datenbank db)
        {
            // An empty Para_1 shows as "61/", so "69/10" is type 69 with parameter 10.
            return string.Join(" ", db.Lese("SELECT Typ, Para_1 FROM TabAuftraege ORDER BY ID").Select(z => z["Typ"] + "/" + z["Para_1"]));
        }

        [Fact]
        public void CheckInSchreibtAuftraegeUndBeginntNeuenAufenthalt()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 7.5);
                db.Ausfuehren("INSERT INTO TabelleGsp (Nst, Wann, Dauer, Rufnummer, Kosten, Typ) VALUES (101, '30.11.2026 10:00:00', '0:01:00 ', '0664111', '0,44', 0)");
                using (DALNOREX_Mainform fenster = db.Fenster())
                {
                // With a single extension in the table, it is already selected when the window
                // opens.
                Assert.Equal(new[] { 101 }, DALNOREX_Mainform.AusgewNst);
                fenster.textName.Text = "Huber";
                fenster.checkAmt.Checked = false;
                fenster.checkDurchwahl.Checked = false;
                fenster.checkZiZi.Checked = true;
                // With only the room-to-room box checked, check-in queues 61, 67 and 69 with
                // parameter 10. It also starts a new stay: the total is cleared, CheckIn is
                // stamped and the call already on record switches from Typ 0 to Typ 1.
                fenster.buttonCheckIn_Click(null, EventArgs.Empty);

                Assert.Equal("61/ 67/ 69/10", Auftraege(db));
                Assert.Equal("Huber", db.Lese("SELECT GastName FROM TabAuftraege").First()["GastName"]);
                var nst = db.Lese("SELECT * FROM TabelleNst").Single();
                Assert.Equal("Huber", nst["Name"]);
                Assert.Equal(true, nst["Eingecheckt"]);
                Assert.Equal(0.0, nst["GesKosten"]);
                Assert.Equal(DateTime.Today, Convert.ToDateTime(nst["CheckIn"]).Date);
                Assert.Equal(1L, db.Lese("SELECT Typ FROM TabelleGsp").Single()["Typ"]);
                Assert.Contains("Nst 101 Huber eingecheckt.", db.Log);
                }
            }
        }

        [Fact]
        public void CheckOutSchreibtAuftragUndBeendetAufenthalt()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 7.5);
                db.Ausfuehren("UPDATE TabelleNst SET Eingecheckt = 1");
                using (DALNOREX_Mainform fenster = db.Fenster())
                {
                // Check-out queues a single order 60, stamps CheckOut and copies the same value to
                // LastCheckOut.
                fenster.buttonCheckOut_Click(null, EventArgs.Empty);

                Assert.Equal("60/", Auftraege(db));
                var nst = db.Lese("SELECT * FROM TabelleNst").Single();
                Assert.Equal(false, nst["Eingecheckt"]);
                Assert.Equal(DateTime.Today, Convert.ToDateTime(nst["CheckOut"]).Date);
                Assert.Equal(nst["CheckOut"], nst["LastCheckOut"]);
                }
            }
        }

        [Theory]
        [InlineData("buttonUpdate_Click", "62/ 68/ 69/11 62/11 68/11 69/11")]
        [InlineData("buttonNachrichtEin_Click", "63/ 63/")]
        [InlineData("buttonNachrichtAus_Click", "64/ 64/")]
        [InlineData("buttonWeckruf_Click", "65/ 65/")]
        [InlineData("buttonWeckrufLoeschen_Click", "66/ 66/")]
        [InlineData("buttonTelZustand_Click", "71/ 71/")]
        [InlineData("buttonGastDaten_Click", "72/ 72/")]
        public void KnopfSchreibtAuftragFuerJedeAusgewaehlteNebenstelle(string knopf, string auftraege)
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 0);
                db.Nebenstelle(102, 0.22, 0);
                using (DALNOREX_Mainform fenster = db.Fenster())
                {
                // Selecting both rows makes every handler write its orders for 101 and 102, which
                // is why each expected string repeats per extension.
                fenster.gridNst.SelectAll();
                fenster.textName.Text = "Maier";
                fenster.numStunde.Value = 6;
                fenster.numMinute.Value = 45;
                // The handlers are non-public, hence the lookup with BindingFlags.NonPublic; each
                // is invoked with a null sender and empty event arguments.
                typeof(DALNOREX_Mainform).GetMethod(knopf, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(fenster, new object[] { null, EventArgs.Empty });

                Assert.Equal(auftraege, Auftraege(db));
                Assert.Equal(new long[] { 101, 102 }, db.Lese("SELECT DISTINCT Nst FROM TabAuftraege ORDER BY Nst").Select(z => (long)z["Nst"]));
                // Update writes six orders for the two extensions and also stores the typed name
                // in TabelleNst.
                if (knopf == "buttonUpdate_Click")
                {
                    Assert.All(db.Lese("SELECT Name FROM TabelleNst"), z => Assert.Equal("Maier", z["Name"]));
                }
                if (knopf == "buttonWeckruf_Click")
                {
                    // W_Zeit takes its hour and minute from the numeric fields, 6 and 45.
                    Assert.Equal("06:45", Convert.ToDateTime(db.Lese("SELECT W_Zeit FROM TabAuftraege").First()["W_Zeit"]).ToString("HH:mm"));
                }
                }
            }
        }

        [Fact]
        public void SammelrechnungZeigtGesamtkostenInDerVorschau()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 12.4);
                // With Vorschau on, the report opens in a preview window; the text of its first
                // nested control holds the report name and fields, the 12.4 total formatted as
                // "12,40 €".
                DALNOREX_Mainform.Conf.Vorschau = true;
                using (DALNOREX_Mainform fenster = db.Fenster())
                {
                fenster.buttonSumRech_Click(null, EventArgs.Empty);

                Assert.Equal(new[] { 101 }, DALNOREX_Mainform.AusgewNst);
                Form vorschau = Application.OpenForms.OfType<DALNOREX_BerichtForm>().Single(form => !form.IsDisposed);
                string text = vorschau.Controls[0].Controls[0].Text;
                Assert.Contains("ReportSumRe.rpt", text);
                Assert.Contains("Kosten: 12,40 €", text);
                Assert.Contains("ChinDate: 01.12.2026 14:00:00", text);
                vorschau.Close();
                }
            }
        }

        [Fact]
        public void DetailrechnungDrucktDieOffenenGespraeche()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 0.44);
                db.Ausfuehren("INSERT INTO TabelleGsp (Nst, Wann, Dauer, Rufnummer, Kosten, Typ) VALUES (101, '02.12.2026 10:00:00', '0:01:00 ', '0664111', '0,44', 0)");
                db.Ausfuehren("INSERT INTO TabelleGsp (Nst, Wann, Dauer, Rufnummer, Kosten, Typ) VALUES (101, '20.11.2026 10:00:00', '0:02:00 ', '0664999', '0,88', 1)");
                DALNOREX_Mainform.Conf.Vorschau = false;
                // A unique printer name per run; the printed report is read back from a text file
                // in the temp folder named after it and then deleted.
                DALNOREX_Mainform.Drucker = "DALNOREX-Test-" + Guid.NewGuid().ToString("N");
                string datei = Path.Combine(Path.GetTempPath(), DALNOREX_Mainform.Drucker + ".txt");
                using (DALNOREX_Mainform fenster = db.Fenster())
                {
                fenster.buttonDetRech_Click(null, EventArgs.Empty);

                string gedruckt = File.ReadAllText(datei);
                File.Delete(datei);
                // Only the 0,44 call appears; the older Typ 1 call to 0664999 must not, and no
                // preview window may remain open.
                Assert.Contains("ReportDetRe.rpt", gedruckt);
                Assert.Contains("Kosten: 0,44 €", gedruckt);
                Assert.Contains("0664111", gedruckt);
                Assert.DoesNotContain("0664999", gedruckt);
                Assert.DoesNotContain(Application.OpenForms.OfType<DALNOREX_BerichtForm>(), form => !form.IsDisposed);
                Assert.Contains("Det. Rechnung für Nst. 101 gedruckt.", db.Log);
                }
            }
        }
    }
}
