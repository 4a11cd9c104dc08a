namespace DALNOREX
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// The program's start and main window: it loads the settings, checks the database, starts
    /// the link chosen in the settings and lets the user run guest orders and invoices for the
    /// extensions selected in the list.
    /// </summary>
    public partial class DALNOREX_Mainform : Form
    {
        public enum BERICHT { SUM_RECH, DET_RECH, DET_BER }

        public static ApplicationSettings Conf = new ApplicationSettings();
        public static string Pfad = ".";
        public static string Version = typeof(DALNOREX_Mainform).Assembly.GetName().Version.ToString();
        public static string Drucker = new System.Drawing.Printing.PrinterSettings().PrinterName;
        public static List<int> AusgewNst = new List<int>();
        public static bool IsFias;
        public static bool DBOK;
        public static bool TelOK;
        public static int LaufendeNr;
        public static CilVonNach.CilVonNach myCilVonNach;

        private static DALNOREX_Mainform Haupt;
        private readonly Telefon telefon = new Telefon();
        private List<string> befehlsliste = new List<string>();
        private BusinessPhoneClass businessPhone;
        private IntelliGate intelliGate;
        private CDR_from_Intelligate cdrListener;
        private Fias.Fias fias;
        private FiasTelefonanlage fiasAnlage;

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Pfad = Application.StartupPath;
            Application.Run(new DALNOREX_Mainform());
        }

        public DALNOREX_Mainform()
        {
            this.InitializeComponent();
            Haupt = this;
            Conf = new ApplicationSettings();
            Conf.LoadAppSettings(Pfad);
            IsFias = Conf.FIAS;
            this.Text = "DALNOREX " + Version;
            this.checkAmt.Checked = Conf.AmtsBer;
            this.checkDurchwahl.Checked = Conf.DurchwahlBer;
            this.checkZiZi.Checked = Conf.ZiZiWahl;
            if (Conf.AuswW > 0 && Conf.AuswH > 0)
            {
                this.StartPosition = FormStartPosition.Manual;
                this.Location = new System.Drawing.Point(Conf.XPos, Conf.YPos);
                this.Size = new System.Drawing.Size(Conf.AuswW, Conf.AuswH);
            }
            string version = new TesteUpdate().Version();
            Meldung(version, !DBOK);
            if (DBOK)
            {
                this.LeseNebenstellen();
            }
        }

        /// <summary>
        /// Adds a time-stamped line to the message list, errors marked, and to the log file when
        /// logging is on. Safe from any thread and without a window.
        /// </summary>
        public static void Meldung(string text, bool error)
        {
            string zeile = DateTime.Now.ToString() + (error ? " FEHLER: " : " ") + text;
            if (Conf != null && Conf.logging)
            {
                try
                {
                    File.AppendAllText(Conf.LogPfad + "\\DALNOREX.log", zeile + Environment.NewLine);
                }
                catch
                {
                }
            }
            DALNOREX_Mainform fenster = Haupt;
            if (fenster == null || fenster.IsDisposed)
            {
                return;
            }
            fenster.ImFenster(fenster.ZeigeMeldung, zeile);
        }

        /// <summary>
        /// Runs the action on the window's thread; without a window handle (not yet or no longer
        /// there) a call from another thread is dropped.
        /// </summary>
        private void ImFenster(Action<string> aktion, string text)
        {
            if (!this.InvokeRequired)
            {
                aktion(text);
                return;
            }
            try
            {
                this.BeginInvoke(aktion, text);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ZeigeMeldung(string zeile)
        {
            lock (this.listMeldungen)
            {
                this.listMeldungen.Items.Add(zeile);
                if (this.listMeldungen.Items.Count > 1000)
                {
                    this.listMeldungen.Items.RemoveAt(0);
                }
                this.listMeldungen.TopIndex = this.listMeldungen.Items.Count - 1;
            }
        }

        private void ZeigeStatus(string text)
        {
            this.ImFenster(status => this.statusText.Text = status, text);
        }

        /// <summary>
        /// Creates the classes of the links chosen in the settings and sets them going.
        /// </summary>
        private void StarteAnlage()
        {
            if (Conf.BP)
            {
                this.businessPhone = new BusinessPhoneClass(Conf.Comport);
                this.timerSekunde.Start();
            }
            if (Conf.IG)
            {
                this.intelliGate = new IntelliGate();
                this.cdrListener = new CDR_from_Intelligate(Conf.EIGENE_ADRESSE, Conf.IG_CDR_PORT);
                this.timer100ms.Start();
            }
            if (Conf.FIAS)
            {
                string produkt = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(typeof(DALNOREX_Mainform).Assembly, typeof(AssemblyProductAttribute))).Product;
                this.fias = new Fias.Fias(Conf.telanl, ref this.befehlsliste, Conf.EIGENE_ADRESSE, Conf.IG_ADRESS, Conf.IG_BEF_PORT, Conf.telanl == Fias.Fias.TELANL.NFON, Conf.Kundennummer, Conf.UserName, Conf.Password, Conf.FingerPrint, "DALNOREX", Version, produkt);
                myCilVonNach = new CilVonNach.CilVonNach(ref this.befehlsliste, CilVonNach.CilVonNach.CilType.CIL2);
                this.fiasAnlage = new FiasTelefonanlage();
                this.fias.Meldung += this.FiasMeldung;
                this.fias.ComandReceived += this.FiasEmpfangen;
                myCilVonNach.Meldung += this.CilMeldung;
                myCilVonNach.sendComand += (sender, satz) => this.fias.sendCommand(satz);
                this.fias.Connect();
                this.timer100ms.Start();
            }
        }

        private void FiasMeldung(object sender, Fias.Fias.MeldungsTye art, string text)
        {
            if (art == Fias.Fias.MeldungsTye.STATUS)
            {
                this.ZeigeStatus(text);
            }
            else if (art != Fias.Fias.MeldungsTye.LINK || Conf.LinkDatenAnz)
            {
                Meldung(text, false);
            }
        }

        private void CilMeldung(object sender, CilVonNach.CilVonNach.MeldungsTye art, string text)
        {
            if (art == CilVonNach.CilVonNach.MeldungsTye.STATUS)
            {
                this.ZeigeStatus(text);
            }
            else
            {
                Meldung(text, false);
            }
        }

        /// <summary>
        /// Books a record the PBX reports over the FIAS link; runs on the link's thread.
        /// </summary>
        private void FiasEmpfangen(object sender, string satz)
        {
            string[] felder = satz.Split('|');
            int zimmer = Convert.ToInt32(myCilVonNach.getParameter(felder, "RN"));
            switch (felder[0])
            {
                case "PS":
                    this.fiasAnlage.PflegeDaten(zimmer, "PS", myCilVonNach.NachCil(satz, true, true, Conf.KostenPP, 10000));
                    break;
                case "WR":
                case "WC":
                    this.fiasAnlage.PflegeDaten(zimmer, felder[0], myCilVonNach.getParameter(felder, "TI"));
                    break;
                case "WA":
                    this.fiasAnlage.PflegeDaten(zimmer, "WA", myCilVonNach.getParameter(felder, "AS"));
                    break;
                case "RE":
                    this.fiasAnlage.PflegeDaten(zimmer, "RE", myCilVonNach.getParameter(felder, "RS"));
                    break;
            }
        }

        private void timerSekunde_Tick(object sender, EventArgs e)
        {
            this.ZeigeStatus(this.businessPhone.alle_MS_Sec());
        }

        private void timer100ms_Tick(object sender, EventArgs e)
        {
            if (this.intelliGate != null)
            {
                this.ZeigeStatus(this.intelliGate.Alle100ms());
            }
            if (this.fias != null)
            {
                TelOK = this.fias.LinkLebt;
                this.fiasAnlage.Alle100ms();
            }
        }

        private void DALNOREX_Mainform_Load(object sender, EventArgs e)
        {
            this.StarteAnlage();
        }

        private void DALNOREX_Mainform_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.timerSekunde.Stop();
            this.timer100ms.Stop();
            if (this.fias != null)
            {
                for (int versuch = 0; versuch < 50 && !this.fias.Stop(); versuch++)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            if (this.cdrListener != null)
            {
                this.cdrListener.Stop();
            }
            System.Drawing.Rectangle lage = this.WindowState == FormWindowState.Normal ? this.Bounds : this.RestoreBounds;
            Conf.XPos = lage.X;
            Conf.YPos = lage.Y;
            Conf.AuswW = lage.Width;
            Conf.AuswH = lage.Height;
            Conf.SaveAppSettings(Pfad);
        }

        /// <summary>
        /// Reads TabelleNst into the extension list; the selected extensions stay selected.
        /// </summary>
        internal void LeseNebenstellen()
        {
            List<int> auswahl = new List<int>(AusgewNst);
            try
            {
                this.gridNst.DataSource = Lese("TabelleNst", "SELECT * FROM TabelleNst ORDER BY Nst");
            }
            catch (Exception ex)
            {
                Meldung(ex.Message, true);
                return;
            }
            if (auswahl.Count > 0)
            {
                this.gridNst.ClearSelection();
                foreach (DataGridViewRow zeile in this.gridNst.Rows)
                {
                    zeile.Selected = auswahl.Contains(Convert.ToInt32(zeile.Cells["Nst"].Value));
                }
            }
        }

        private void gridNst_SelectionChanged(object sender, EventArgs e)
        {
            AusgewNst.Clear();
            foreach (DataGridViewRow zeile in this.gridNst.SelectedRows)
            {
                AusgewNst.Add(Convert.ToInt32(zeile.Cells["Nst"].Value));
            }
            AusgewNst.Sort();
        }

        /// <summary>
        /// Opens the connection and makes the command; the values go in as parameters in order.
        /// </summary>
        private static OleDbCommand Befehl(OleDbConnection verbindung, string sql, object[] werte)
        {
            verbindung.ConnectionString = Conf.GDE_Connectionstring;
            verbindung.Open();
            OleDbCommand befehl = new OleDbCommand(sql, verbindung);
            foreach (object wert in werte)
            {
                befehl.Parameters.AddWithValue("?", wert);
            }
            return befehl;
        }

        private static DataTable Lese(string tabelle, string sql, params object[] werte)
        {
            OleDbConnection verbindung = new OleDbConnection();
            try
            {
                DataTable gelesen = new DataTable(tabelle);
                new OleDbDataAdapter(Befehl(verbindung, sql, werte)).Fill(gelesen);
                return gelesen;
            }
            finally
            {
                verbindung.Close();
            }
        }

        private static void Schreibe(string sql, params object[] werte)
        {
            OleDbConnection verbindung = new OleDbConnection();
            try
            {
                Befehl(verbindung, sql, werte).ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Meldung(ex.Message, true);
            }
            finally
            {
                verbindung.Close();
            }
        }

        /// <summary>
        /// Runs the order for every selected extension, then refreshes the list.
        /// </summary>
        private void FuerAusgewaehlte(Action<int> auftrag)
        {
            foreach (int nst in AusgewNst.ToArray())
            {
                auftrag(nst);
            }
            this.LeseNebenstellen();
        }

        internal void buttonCheckIn_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst =>
            {
                this.telefon.TelCheckIn(nst, this.textName.Text, this.checkAmt.Checked, this.checkDurchwahl.Checked, this.checkZiZi.Checked, (int)this.numSprache.Value);
                Schreibe("UPDATE TabelleNst SET Name = ?, Eingecheckt = ?, CheckIn = ?, GesKosten = 0, Einheiten = 0 WHERE Nst = ?", this.textName.Text, true, DateTime.Now.ToString(), nst);
                Schreibe("UPDATE TabelleGsp SET Typ = 1 WHERE Nst = ?", nst);
            });
        }

        internal void buttonUpdate_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst =>
            {
                this.telefon.Update(nst, this.textName.Text, this.checkAmt.Checked, this.checkDurchwahl.Checked, this.checkZiZi.Checked, (int)this.numSprache.Value);
                Schreibe("UPDATE TabelleNst SET Name = ? WHERE Nst = ?", this.textName.Text, nst);
            });
        }

        internal void buttonCheckOut_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst =>
            {
                this.telefon.TelCheckOut(nst);
                string jetzt = DateTime.Now.ToString();
                Schreibe("UPDATE TabelleNst SET Eingecheckt = ?, CheckOut = ?, LastCheckOut = ? WHERE Nst = ?", false, jetzt, jetzt, nst);
            });
        }

        internal void buttonNachrichtEin_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst => this.telefon.SendeNachricht(nst, ""));
        }

        internal void buttonNachrichtAus_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst => this.telefon.LoescheNachricht(nst));
        }

        internal void buttonWeckruf_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst => this.telefon.SetzeWeckzeit(nst, (int)this.numStunde.Value, (int)this.numMinute.Value));
        }

        internal void buttonWeckrufLoeschen_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst => this.telefon.LoeschWeckruf(nst));
        }

        internal void buttonTelZustand_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst => this.telefon.GetPhoneState(nst));
        }

        internal void buttonGastDaten_Click(object sender, EventArgs e)
        {
            this.FuerAusgewaehlte(nst => this.telefon.GetGuestData(nst));
        }

        private void buttonAktualisieren_Click(object sender, EventArgs e)
        {
            this.LeseNebenstellen();
        }

        internal void buttonSumRech_Click(object sender, EventArgs e)
        {
            this.Berichte(BERICHT.SUM_RECH);
        }

        internal void buttonDetRech_Click(object sender, EventArgs e)
        {
            this.Berichte(BERICHT.DET_RECH);
        }

        internal void buttonDetBer_Click(object sender, EventArgs e)
        {
            this.Berichte(BERICHT.DET_BER);
        }

        /// <summary>
        /// Opens the report form for each selected extension in turn; the form clears AusgewNst
        /// when the user cancels a failed print job. Afterwards AusgewNst again holds the grid's selection.
        /// </summary>
        private void Berichte(BERICHT bericht)
        {
            while (AusgewNst.Count > 0)
            {
                int nst = AusgewNst[0];
                AusgewNst.RemoveAt(0);
                try
                {
                    DataTable nebenstelle = Lese("TabelleNst", "SELECT * FROM TabelleNst WHERE Nst = ?", nst);
                    DataSet daten = new DataSet("GDEOBI");
                    daten.Tables.Add(Lese("TabelleGsp", "SELECT * FROM TabelleGsp WHERE Nst = ? AND Typ = 0 ORDER BY ID", nst));
                    DataRow zeile = nebenstelle.Rows[0];
                    DALNOREX_BerichtForm form = new DALNOREX_BerichtForm(bericht, Conf.Vorschau, nst.ToString(), zeile["Name"].ToString(), "", "", "", zeile["CheckIn"].ToString(), Convert.ToDouble(zeile["GesKosten"] is DBNull ? 0 : zeile["GesKosten"]).ToString("0.00"), daten, false);
                    form.Show(this);
                }
                catch (ObjectDisposedException)
                {
                    // Without preview the form prints and disposes itself in Load.
                }
                catch (Exception ex)
                {
                    Meldung("Nst. " + nst + ": " + ex.Message, true);
                }
            }
            this.gridNst_SelectionChanged(this, EventArgs.Empty);
        }
    }
}
