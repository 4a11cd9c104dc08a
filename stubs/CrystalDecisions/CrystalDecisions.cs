// Stand-in for the Crystal Reports renderer, which is not to be had here. It keeps what the
// code hands a report (its name, parameter values and data set) and shows that as plain text;
// printing writes the same text to a file named after the printer in the temp folder, or to
// Standarddrucker.txt there when no printer is named (the default printer).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CrystalDecisions.Shared;

namespace CrystalDecisions.ReportSource
{
    public interface IReportSource
    {
        string Text(ParameterFields felder);

        string PrinterName { get; }
    }
}

namespace CrystalDecisions.Shared
{
    public interface IParameterField
    {
    }

    public class ParameterDiscreteValue
    {
        public object Value;
    }

    public class ParameterValues : List<ParameterDiscreteValue>
    {
    }

    public class ParameterField : IParameterField
    {
        public string Name;
        public readonly ParameterValues CurrentValues = new ParameterValues();
    }

    public class ParameterFields : List<ParameterField>
    {
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class Section
    {
        public int Height;
    }

    public class ReportDefinition
    {
        public readonly List<Section> Sections = new List<Section> { new Section(), new Section(), new Section(), new Section(), new Section() };
    }

    public class DataDefinition
    {
        public readonly List<IParameterField> ParameterFields = new List<IParameterField>();
    }

    public class PrintOptions
    {
        public string PrinterName = "";
    }

    public class ReportDocument : CrystalDecisions.ReportSource.IReportSource
    {
        public readonly ReportDefinition ReportDefinition = new ReportDefinition();
        public readonly DataDefinition DataDefinition = new DataDefinition();
        public readonly PrintOptions PrintOptions = new PrintOptions();
        private readonly List<string> werte = new List<string>();
        private DataSet daten;

        public virtual string ResourceName { get; set; }

        public virtual bool NewGenerator { get; set; }

        public virtual string FullResourceName { get; set; }

        public string PrinterName { get { return PrintOptions.PrinterName; } }

        public void Refresh()
        {
            werte.Clear();
        }

        public void SetDataSource(DataSet dataSet)
        {
            daten = dataSet;
        }

        public void SetParameterValue(string name, object value)
        {
            werte.Add(name + ": " + value);
        }

        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            Drucke(PrintOptions.PrinterName, Text(null));
        }

        public void Close()
        {
            werte.Clear();
            daten = null;
        }

        internal static void Drucke(string drucker, string text)
        {
            if (string.IsNullOrEmpty(drucker))
            {
                drucker = "Standarddrucker";
            }
            File.AppendAllText(Path.Combine(Path.GetTempPath(), drucker + ".txt"), text + "\f" + Environment.NewLine);
        }

        public string Text(ParameterFields felder)
        {
            StringBuilder text = new StringBuilder(ResourceName + Environment.NewLine);
            foreach (ParameterField feld in felder ?? new ParameterFields())
            {
                foreach (ParameterDiscreteValue wert in feld.CurrentValues)
                {
                    text.AppendLine(feld.Name + ": " + wert.Value);
                }
            }
            foreach (string wert in werte)
            {
                text.AppendLine(wert);
            }
            foreach (DataTable tabelle in (daten ?? new DataSet()).Tables)
            {
                foreach (DataRow zeile in tabelle.Rows)
                {
                    text.AppendLine(string.Join("\t", zeile.ItemArray));
                }
            }
            return text.ToString();
        }
    }

    public class ReportClass : ReportDocument
    {
    }
}

namespace CrystalDecisions.Windows.Forms
{
    public class CrystalReportViewer : UserControl
    {
        private readonly TextBox anzeige = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F) };
        private object reportSource;
        private ParameterFields parameterFieldInfo;

        public CrystalReportViewer()
        {
            Controls.Add(anzeige);
        }

        public int ActiveViewIndex { get; set; }

        public bool DisplayGroupTree { get; set; }

        public bool ShowGroupTreeButton { get; set; }

        public bool ShowTextSearchButton { get; set; }

        public object ReportSource
        {
            get { return reportSource; }
            set { reportSource = value; RefreshReport(); }
        }

        public ParameterFields ParameterFieldInfo
        {
            get { return parameterFieldInfo; }
            set { parameterFieldInfo = value; RefreshReport(); }
        }

        // The report is laid out when the viewer is shown, after the data source is set.
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible)
            {
                RefreshReport();
            }
            base.OnVisibleChanged(e);
        }

        public void RefreshReport()
        {
            CrystalDecisions.ReportSource.IReportSource bericht = reportSource as CrystalDecisions.ReportSource.IReportSource;
            anzeige.Text = bericht == null ? "" : bericht.Text(parameterFieldInfo);
        }

        public void PrintReport()
        {
            CrystalDecisions.ReportSource.IReportSource bericht = (CrystalDecisions.ReportSource.IReportSource)reportSource;
            CrystalDecisions.CrystalReports.Engine.ReportDocument.Drucke(bericht.PrinterName, bericht.Text(parameterFieldInfo));
        }
    }
}
