/*
 * Shows or prints one of three Crystal reports for a single Nst, filling the same ten named
 * parameters from DALNOREX_Mainform.Conf and the constructor values. Load first collects the
 * parameters through AddParam into myFields and hands them to the viewer. It then picks the report
 * by Bericht and sets that report's header height and data set. Without preview, the form prints
 * and disposes itself inside Load. Unattended SUM_RECH and DET_RECH runs build a fresh report
 * object for DALNOREX_Mainform.Drucker, while the other cases print from the viewer.
 */
namespace DALNOREX
{
    using System;
    using System.Data;
    using System.Windows.Forms;
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;
    using CrystalDecisions.Windows.Forms;

    public partial class DALNOREX_BerichtForm : Form
    {
        /// <summary>
        /// Raw text from the caller. Kosten gets " €" appended only when it is passed to the
        /// reports, so "12,50" becomes "12,50 €".
        /// </summary>
        string Nst, Name_, Plz, Ort, Adresse, ChinDat, Kosten;

        /// <summary>
        /// Picks the report in Load. A value other than SUM_RECH, DET_RECH or DET_BER leaves
        /// ReportSumRe as the viewer source, because AddParam sets that source last.
        /// </summary>
        private DALNOREX_Mainform.BERICHT Bericht;

        /// <summary>
        /// When true, the form stays open as an on-screen view and nothing is printed.
        /// </summary>
        private bool Vorschau;

        /// <summary>
        /// Passed to SetDataSource only for DET_RECH and DET_BER; SUM_RECH gets parameters but no
        /// data set.
        /// </summary>
        private DataSet ds;

        /// <summary>
        /// Selects the direct printer path only when it is false and Bericht is SUM_RECH or
        /// DET_RECH.
        /// </summary>
        private bool dialog = true;

        /// <summary>
        /// Grows by one field for each AddParam call, ten in all, and is handed to the viewer once
        /// Load has added them.
        /// </summary>
        private ParameterFields myFields = new ParameterFields();

        /// <summary>
        /// Only stores the values; everything happens in Load. With Dialog false and no preview,
        /// SUM_RECH and DET_RECH go straight to DALNOREX_Mainform.Drucker.
        /// </summary>
        public DALNOREX_BerichtForm(DALNOREX_Mainform.BERICHT inBericht, bool inVorschau, string inNst, string inName, string inPlz, string inOrt, string inAdresse, string inChinDat, string inKosten, DataSet indataset, bool Dialog)
        {
            this.InitializeComponent();
            this.Vorschau = inVorschau;
            this.Bericht = inBericht;
            this.Nst = inNst;
            this.Name_ = inName;
            this.Plz = inPlz;
            this.Ort = inOrt;
            this.Adresse = inAdresse;
            this.ChinDat = inChinDat;
            this.Kosten = inKosten;
            this.ds = indataset;
            this.dialog = Dialog;
        }

        /// <summary>
        /// Parameters go in first, then the report is chosen, then the printing decision follows;
        /// each step relies on the one before.
        /// </summary>
        private void DALNOREX_BerichtForm_Load(object sender, EventArgs e)
        {
            this.AddParam("Kopf1", DALNOREX_Mainform.Conf.Kopf1);
            this.AddParam("Kopf2", DALNOREX_Mainform.Conf.Kopf2);
            this.AddParam("Fus", DALNOREX_Mainform.Conf.Fus);
            this.AddParam("Nst", this.Nst);
            this.AddParam("GastName", this.Name_);
            this.AddParam("Plz", this.Plz);
            this.AddParam("Ort", this.Ort);
            this.AddParam("Adresse", this.Adresse);
            this.AddParam("ChinDate", this.ChinDat);
            this.AddParam("Kosten", this.Kosten + " €");
            // Must follow all the AddParam calls, because each of them replaces ParameterFieldInfo
            // with an empty collection; assigning it here leaves the viewer holding all ten
            // fields.
            this.crystalReportViewer1.ParameterFieldInfo = this.myFields;
            if (this.Bericht == DALNOREX_Mainform.BERICHT.SUM_RECH)
            {
                this.crystalReportViewer1.ReportSource = this.ReportSumRe;
                // Section1 takes the configured header height; DET_BER keeps whatever height its
                // own report definition holds.
                this.ReportSumRe.Section1.Height = DALNOREX_Mainform.Conf.KopfHoehe;
            }
            else if (this.Bericht == DALNOREX_Mainform.BERICHT.DET_RECH)
            {
                this.crystalReportViewer1.ReportSource = this.ReportDetRe;
                this.ReportDetRe.Section1.Height = DALNOREX_Mainform.Conf.KopfHoehe;
                this.ReportDetRe.SetDataSource(this.ds);
            }
            else if (this.Bericht == DALNOREX_Mainform.BERICHT.DET_BER)
            {
                this.crystalReportViewer1.ReportSource = this.ReportDetBer;
                this.ReportDetBer.SetDataSource(this.ds);
            }

            // In preview mode nothing below runs, and the form shows the chosen report.
            if (!this.Vorschau)
            {
                // Unattended summary invoice: a separate ReportSumRe instance gets the printer
                // name and the parameters set by name, instead of going through the viewer's
                // myFields.
                if (!this.dialog && this.Bericht == DALNOREX_Mainform.BERICHT.SUM_RECH)
                {
                    try
                    {
                        ReportSumRe sumReport = new ReportSumRe();
                        sumReport.PrintOptions.PrinterName = DALNOREX_Mainform.Drucker;
                        sumReport.Refresh();
                        // Same header height as the viewer path for SUM_RECH.
                        sumReport.Section1.Height = DALNOREX_Mainform.Conf.KopfHoehe;
                        CrystalReportViewer druckViewer = new CrystalReportViewer();
                        druckViewer.RefreshReport();
                        druckViewer.ReportSource = sumReport;
                        sumReport.SetParameterValue("Kopf1", DALNOREX_Mainform.Conf.Kopf1);
                        sumReport.SetParameterValue("Kopf2", DALNOREX_Mainform.Conf.Kopf2);
                        sumReport.SetParameterValue("Fus", DALNOREX_Mainform.Conf.Fus);
                        sumReport.SetParameterValue("Nst", this.Nst);
                        sumReport.SetParameterValue("GastName", this.Name_);
                        sumReport.SetParameterValue("Plz", this.Plz);
                        sumReport.SetParameterValue("Ort", this.Ort);
                        sumReport.SetParameterValue("Adresse", this.Adresse);
                        sumReport.SetParameterValue("ChinDate", this.ChinDat);
                        sumReport.SetParameterValue("Kosten", this.Kosten + " €");
                        // Prints one copy, uncollated, with 0 passed as both start page and end
                        // page.
                        sumReport.PrintToPrinter(1, false, 0, 0);
                        sumReport.Close();
                        druckViewer.Dispose();
                        DALNOREX_Mainform.Meldung("Sum. Rechnung für Nst. " + this.Nst + " gedruckt.", false);
                    }
                    catch
                    {
                        DALNOREX_Mainform.Meldung("Fehler bei Rechnungsdruck für Nst. " + this.Nst + " gedruckt.", true);
                        DialogResult antwort = MessageBox.Show("Wollen Sie den Druckauftrag abbrechen ??", "Fehler beim Ausdruck.", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                        if (antwort == DialogResult.Yes)
                        {
                            // Answering Yes empties DALNOREX_Mainform.AusgewNst; answering No
                            // leaves it unchanged.
                            DALNOREX_Mainform.AusgewNst.Clear();
                        }
                    }

                    // Disposes the form from inside its own Load, whether printing succeeded or
                    // failed, so in this mode the form never stays open.
                    this.Dispose();
                    return;
                }
                // Follows the same sequence as the summary branch, but also applies the header
                // height and attaches ds before printing.
                if (!this.dialog && this.Bericht == DALNOREX_Mainform.BERICHT.DET_RECH)
                {
                    try
                    {
                        ReportDetRe detReport = new ReportDetRe();
                        detReport.PrintOptions.PrinterName = DALNOREX_Mainform.Drucker;
                        detReport.Refresh();
                        detReport.Section1.Height = DALNOREX_Mainform.Conf.KopfHoehe;
                        detReport.SetDataSource(this.ds);
                        CrystalReportViewer druckViewer = new CrystalReportViewer();
                        druckViewer.RefreshReport();
                        druckViewer.ReportSource = detReport;
                        detReport.SetParameterValue("Kopf1", DALNOREX_Mainform.Conf.Kopf1);
                        detReport.SetParameterValue("Kopf2", DALNOREX_Mainform.Conf.Kopf2);
                        detReport.SetParameterValue("Fus", DALNOREX_Mainform.Conf.Fus);
                        detReport.SetParameterValue("Nst", this.Nst);
                        detReport.SetParameterValue("GastName", this.Name_);
                        detReport.SetParameterValue("Plz", this.Plz);
                        detReport.SetParameterValue("Ort", this.Ort);
                        detReport.SetParameterValue("Adresse", this.Adresse);
                        detReport.SetParameterValue("ChinDate", this.ChinDat);
                        detReport.SetParameterValue("Kosten", this.Kosten + " €");
                        detReport.PrintToPrinter(1, false, 0, 0);
                        detReport.Close();
                        druckViewer.Dispose();
                        DALNOREX_Mainform.Meldung("Det. Rechnung für Nst. " + this.Nst + " gedruckt.", false);
                    }
                    catch
                    {
                        DALNOREX_Mainform.Meldung("Fehler bei Rechnungsdruck für Nst. " + this.Nst + "!", true);
                        DialogResult antwort = MessageBox.Show("Wollen Sie den Druckauftrag abbrechen ??", "Fehler beim Ausdruck.", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
                        if (antwort == DialogResult.Yes)
                        {
                            DALNOREX_Mainform.AusgewNst.Clear();
                        }
                    }

                    this.Dispose();
                    return;
                }
                // Reached when dialog is true, or for DET_BER in any mode; the viewer prints
                // whichever report was chosen above.
                this.crystalReportViewer1.PrintReport();
                this.Dispose();
            }
        }

        /// <summary>
        /// Wraps text as the single discrete current value of a new parameter field named Param and
        /// appends that field to myFields.
        /// </summary>
        private void AddParam(string Param, string text)
        {
            ParameterDiscreteValue wert = new ParameterDiscreteValue();
            ParameterField feld = new ParameterField();
            // Resets the viewer's parameter collection on every call; Load restores it with
            // myFields once all ten fields are in.
            this.crystalReportViewer1.ParameterFieldInfo = new ParameterFields();
            feld.Name = Param;
            wert.Value = text;
            feld.CurrentValues.Add(wert);
            this.myFields.Add(feld);
            // Leaves ReportSumRe as the viewer source; Load replaces it for DET_RECH and DET_BER.
            this.crystalReportViewer1.ReportSource = this.ReportSumRe;
        }
    }
}
