using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DALNOREX.Tests
{
    /// <summary>
    /// A temporary folder with a GDEOBI database made from the schema, and settings that point
    /// at it, log into it and start no link.
    /// </summary>
    public class Datenbank : IDisposable
    {
        /// <summary>
        /// Format "N" gives 32 hex digits without hyphens, so each instance gets its own folder and
        /// no test sees another's files.
        /// </summary>
        public readonly string Ordner = Path.Combine(Path.GetTempPath(), "dalnorex-" + Guid.NewGuid().ToString("N"));

        public Datenbank()
        {
            Directory.CreateDirectory(Ordner);
            Ausfuehren(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DALNOREX", "GDEOBI.sql")));
            DALNOREX_Mainform.Conf = new ApplicationSettings
            {
                GDE_Connectionstring = "Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + Path.Combine(Ordner, "GDEOBI.mdb") + ";",
                FIAS = false,
                logging = true,
                LogPfad = Ordner,
            };
            DALNOREX_Mainform.IsFias = false;
            DALNOREX_Mainform.TelOK = false;
            DALNOREX_Mainform.AusgewNst.Clear();
        }

        public string Log
        {
            get
            {
                string datei = Path.Combine(Ordner, "DALNOREX.log");
                // Returns an empty string until something has been logged.
                return File.Exists(datei) ? File.ReadAllText(datei) : "";
            }
        }

        public void Ausfuehren(string sql, params object[] werte)
        {
            using (SqliteConnection verbindung = new SqliteConnection("Data Source=" + Path.Combine(Ordner, "GDEOBI.mdb")))
            {
                verbindung.Open();
                SqliteCommand befehl = new SqliteCommand(sql, verbindung);
                // Values bind by position to the "?" marks in order, as Nebenstelle relies on.
                foreach (object wert in werte)
                {
                    befehl.Parameters.Add(new SqliteParameter { Value = wert });
                }
                befehl.ExecuteNonQuery();
            }
        }

        public List<Dictionary<string, object>> Lese(string sql)
        {
            List<Dictionary<string, object>> zeilen = new List<Dictionary<string, object>>();
            using (SqliteConnection verbindung = new SqliteConnection("Data Source=" + Path.Combine(Ordner, "GDEOBI.mdb")))
            {
                verbindung.Open();
                SqliteDataReader leser = new SqliteCommand(sql, verbindung).ExecuteReader();
                while (leser.Read())
                {
                    Dictionary<string, object> zeile = new Dictionary<string, object>();
                    for (int i = 0; i < leser.FieldCount; i++)
                    {
                        // Values keep the type the provider returns; the tests compare Nst with
                        // 101L, for example.
                        zeile[leser.GetName(i)] = leser.GetValue(i);
                    }
                    zeilen.Add(zeile);
                }
            }
            return zeilen;
        }

        public void Nebenstelle(int nst, double kostenPP, double gesKosten)
        {
            // The row describes a guest extension named 'Zimmer' with no units and Eingecheckt set
            // to 0.
            Ausfuehren("INSERT INTO TabelleNst (Nst, Name, Kostenstelle, Gast, KostenPP, RufUntrdr, GesKosten, Einheiten, CheckIn, Eingecheckt) VALUES (?, 'Zimmer', 1, 1, ?, 3, ?, 0, '01.12.2026 14:00:00', 0)", nst, kostenPP, gesKosten);
        }

        /// <summary>
        /// Starts the main window as the program does, with the current settings stored as
        /// DALNOREX.config in the folder.
        /// </summary>
        public DALNOREX_Mainform Fenster()
        {
            DALNOREX_Mainform.Conf.SaveAppSettings(Ordner);
            DALNOREX_Mainform.Pfad = Ordner;
            return new DALNOREX_Mainform();
        }

        public static int FreierPort()
        {
            TcpListener suche = new TcpListener(IPAddress.Loopback, 0);
            suche.Start();
            int port = ((IPEndPoint)suche.LocalEndpoint).Port;
            suche.Stop();
            return port;
        }

        /// <summary>
        /// Polls until the condition holds or the time is up, running the given step in between.
        /// </summary>
        public static bool Warte(Func<bool> bedingung, Action schritt = null, int millisekunden = 15000)
        {
            DateTime ende = DateTime.Now.AddMilliseconds(millisekunden);
            // The condition is checked before any step runs, so a condition that already holds
            // returns true at once without running the step.
            while (!bedingung())
            {
                if (DateTime.Now > ende)
                {
                    return false;
                }
                if (schritt != null)
                {
                    schritt();
                }
                // DoEvents handles pending window messages, so form-driven code keeps running
                // while the test waits.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public void Dispose()
        {
            try
            {
                // Any failure to delete is ignored, which leaves the folder behind.
                Directory.Delete(Ordner, true);
            }
            catch
            {
            }
        }
    }
}
