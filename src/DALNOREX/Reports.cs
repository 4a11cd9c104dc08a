namespace DALNOREX
{
    using System.ComponentModel;
    using CrystalDecisions.CrystalReports.Engine;

    /// <summary>
    /// Summary invoice: header, guest and the total amount.
    /// </summary>
    public class ReportSumRe : ReportClass
    {
        public override string ResourceName
        {
            get
            {
                return "ReportSumRe.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        public override string FullResourceName
        {
            get
            {
                return "DALNOREX.ReportSumRe.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// The report header; its height is set from Conf.KopfHoehe.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section1
        {
            get
            {
                return this.ReportDefinition.Sections[0];
            }
        }
    }

    /// <summary>
    /// Detailed invoice: header, guest, total and the call records of the data set.
    /// </summary>
    public class ReportDetRe : ReportClass
    {
        public override string ResourceName
        {
            get
            {
                return "ReportDetRe.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        public override string FullResourceName
        {
            get
            {
                return "DALNOREX.ReportDetRe.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// The report header; its height is set from Conf.KopfHoehe.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section1
        {
            get
            {
                return this.ReportDefinition.Sections[0];
            }
        }
    }

    /// <summary>
    /// Detailed report of the call records of the data set.
    /// </summary>
    public class ReportDetBer : ReportClass
    {
        public override string ResourceName
        {
            get
            {
                return "ReportDetBer.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        public override string FullResourceName
        {
            get
            {
                return "DALNOREX.ReportDetBer.rpt";
            }
            set
            {
                // Do nothing
            }
        }
    }

    /// <summary>
    /// Cost-centre report.
    /// </summary>
    public class KstReport : ReportClass
    {
        public override string ResourceName
        {
            get
            {
                return "KstReport.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        public override string FullResourceName
        {
            get
            {
                return "DALNOREX.KstReport.rpt";
            }
            set
            {
                // Do nothing
            }
        }
    }
}
