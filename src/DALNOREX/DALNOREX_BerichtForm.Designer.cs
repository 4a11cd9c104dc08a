namespace DALNOREX
{
    using System;
    using System.Windows.Forms;
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Windows.Forms;


    public partial class DALNOREX_BerichtForm : Form
    {
        CrystalReportViewer crystalReportViewer1;
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.crystalReportViewer1 = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.ReportDetBer = new DALNOREX.ReportDetBer();
            this.ReportSumRe = new DALNOREX.ReportSumRe();
            this.ReportDetRe = new DALNOREX.ReportDetRe();
            this.KstReport1 = new DALNOREX.KstReport();
            this.ReportDetails1 = new DALNOREX.ReportDetails();
            this.SuspendLayout();
            // 
            // crystalReportViewer1
            // 
            this.crystalReportViewer1.ActiveViewIndex = 0;
            this.crystalReportViewer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.crystalReportViewer1.DisplayGroupTree = false;
            this.crystalReportViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crystalReportViewer1.Location = new System.Drawing.Point(0, 0);
            this.crystalReportViewer1.Name = "crystalReportViewer1";
            this.crystalReportViewer1.ReportSource = this.ReportDetails1;
            this.crystalReportViewer1.ShowGroupTreeButton = false;
            this.crystalReportViewer1.ShowTextSearchButton = false;
            this.crystalReportViewer1.Size = new System.Drawing.Size(934, 614);
            this.crystalReportViewer1.TabIndex = 0;
            // 
            // DALNOREX_BerichtForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(934, 614);
            this.Controls.Add(this.crystalReportViewer1);
            this.Name = "DALNOREX_BerichtForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "DALNOREX_BerichtForm";
            this.Load += new System.EventHandler(this.DALNOREX_BerichtForm_Load);
            this.ResumeLayout(false);
        }

        private ReportSumRe ReportSumRe;
        private ReportDetRe ReportDetRe;
        private ReportDetBer ReportDetBer;
        private DALNOREX.KstReport KstReport1;
        private ReportDetails ReportDetails1;
    }
}
