/*
 * Checks start-up behaviour against the test database folder: settings saved to and loaded from
 * db.Ordner, the database version read through TesteUpdate, and the main window taking its
 * position and size from the settings and writing its location back when it closes.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace DALNOREX.Tests
{
    public class StartTests
    {
        [Fact]
        public void EinstellungenWerdenGespeichertUndGeladen()
        {
            using (Datenbank db = new Datenbank())
            {
                ApplicationSettings fehlt = new ApplicationSettings();
                // With no settings file in the folder, loading returns false and defaults such as
                // Comport "COM1" stay.
                Assert.False(fehlt.LoadAppSettings(db.Ordner));
                Assert.Equal("COM1", fehlt.Comport);

                // Comport also accepts a host:port form, and the telanl enum survives the round
                // trip.
                ApplicationSettings conf = new ApplicationSettings { Comport = "127.0.0.1:4001", KostenPP = 0.12, BP = true, FIAS = false, IG_CDR_PORT = 1090, ZiZu2 = 7, telanl = Fias.Fias.TELANL.NUR_CDR };
                Assert.True(conf.SaveAppSettings(db.Ordner));
                ApplicationSettings geladen = new ApplicationSettings();
                Assert.True(geladen.LoadAppSettings(db.Ordner));
                Assert.Equal("127.0.0.1:4001", geladen.Comport);
                Assert.Equal(0.12, geladen.KostenPP);
                Assert.True(geladen.BP);
                Assert.False(geladen.FIAS);
                Assert.Equal(1090, geladen.IG_CDR_PORT);
                Assert.Equal(7, geladen.ZiZu2);
                Assert.Equal(Fias.Fias.TELANL.NUR_CDR, geladen.telanl);
            }
        }

        [Fact]
        public void DatenbankversionWirdGelesenOderEingetragen()
        {
            using (Datenbank db = new Datenbank())
            {
                DALNOREX_Mainform.DBOK = false;
                // Version sets DBOK and reports the number in Tab_Version, 3 here.
                Assert.Equal("DB Version 3", new TesteUpdate().Version());
                Assert.True(DALNOREX_Mainform.DBOK);
                Assert.Equal(3L, db.Lese("SELECT Version FROM Tab_Version").Single()["Version"]);

                // A changed version 7 is read back, and Tab_Version still holds a single row.
                db.Ausfuehren("UPDATE Tab_Version SET Version = 7");
                DALNOREX_Mainform.Conf.GDE_Connectionstring += "Jet OLEDB:Database Password=geheim;";
                Assert.Equal("DB Version 7", new TesteUpdate().Version());
                Assert.Single(db.Lese("SELECT * FROM Tab_Version"));
                string verbindung = DALNOREX_Mainform.Conf.GDE_Connectionstring;
                // The password part is appended once; a second Version call leaves the connection
                // string unchanged.
                Assert.EndsWith("; Persist Security Info = True;Jet OLEDB:Database Password=geheim;", verbindung);
                new TesteUpdate().Version();
                Assert.Equal(verbindung, DALNOREX_Mainform.Conf.GDE_Connectionstring);
            }
        }

        [Fact]
        public void FensterStartetUndSpeichertLageBeimSchliessen()
        {
            using (Datenbank db = new Datenbank())
            {
                db.Nebenstelle(101, 0.22, 0);
                DALNOREX_Mainform.Conf.XPos = 40;
                DALNOREX_Mainform.Conf.YPos = 30;
                DALNOREX_Mainform.Conf.AuswW = 900;
                DALNOREX_Mainform.Conf.AuswH = 500;
                DALNOREX_Mainform.DBOK = false;
                DALNOREX_Mainform fenster = db.Fenster();
                Assert.True(DALNOREX_Mainform.DBOK);
                // Opening the window lists the database version among the messages and shows one
                // grid row per extension.
                Assert.Contains(fenster.listMeldungen.Items.Cast<string>(), zeile => zeile.EndsWith(" DB Version 3"));
                Assert.Equal(1, fenster.gridNst.RowCount);

                fenster.Show();
                Assert.Equal(new Point(40, 30), fenster.Location);
                Assert.Equal(new Size(900, 500), fenster.Size);
                fenster.Location = new Point(60, 70);
                // Closing saves the moved location while keeping the width set before, 900.
                fenster.Close();
                ApplicationSettings geladen = new ApplicationSettings();
                geladen.LoadAppSettings(db.Ordner);
                Assert.Equal(60, geladen.XPos);
                Assert.Equal(70, geladen.YPos);
                Assert.Equal(900, geladen.AuswW);
            }
        }
    }
}
