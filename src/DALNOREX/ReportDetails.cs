/*
 * Typed wrapper around the Crystal report embedded as DALNOREX.ReportDetails.rpt, derived from
 * ReportClass. The resource-name properties tell the base class which embedded report to load, and
 * their setters ignore any value. The Section and Parameter properties index straight into the
 * loaded definition's Sections and ParameterFields. They therefore match only as long as the .rpt
 * keeps that layout. In DALNOREX_BerichtForm this report is the viewer's first source from
 * InitializeComponent, and Load replaces it.
 */
namespace DALNOREX
{
    using System.ComponentModel;
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.ReportSource;
    using CrystalDecisions.Shared;

    public class ReportDetails : ReportClass
    {
        /// <summary>
        /// Adds nothing to the base constructor; the report definition comes from the resource
        /// named by the properties below.
        /// </summary>
        public ReportDetails()
        {
            // Do nothing
        }

        /// <summary>
        /// Short name of the embedded .rpt. The setter discards assignments, so the name cannot be
        /// changed from outside.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                return "ReportDetails.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Always returns true; assignments are discarded, as on the resource-name properties.
        /// </summary>
        public override bool NewGenerator
        {
            get
            {
                return true;
            }
            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// The namespace followed by ResourceName, which is how the embedded report is addressed by
        /// its full name.
        /// </summary>
        public override string FullResourceName
        {
            get
            {
                return "DALNOREX.ReportDetails.rpt";
            }
            set
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Sections are reached by position 0 to 4 and not by name. ReportSumRe and ReportDetRe
        /// have a Section1 of the same name, whose Height DALNOREX_BerichtForm sets from
        /// Conf.KopfHoehe.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section1
        {
            get
            {
                // The index is resolved only when the getter runs, so a report with fewer sections
                // fails on access, not at construction.
                return this.ReportDefinition.Sections[0];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section2
        {
            get
            {
                return this.ReportDefinition.Sections[1];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section3
        {
            get
            {
                return this.ReportDefinition.Sections[2];
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Section Section4
        {
            get
            {
                return this.ReportDefinition.Sections[3];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Section Section5
        {
            get
            {
                // Last of the five positions; this getter is the first to fail if the report
                // definition has fewer than five sections.
                return this.ReportDefinition.Sections[4];
            }
        }

        /// <summary>
        /// Parameter fields are taken by position 0 to 9. DALNOREX_BerichtForm passes values by
        /// name, so its order, with Nst fourth, need not match this one. Code using these
        /// properties must follow this order, where ChinDate is 7 and Nst is 8.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Kopf1
        {
            get
            {
                // Reads the field at position 0 whatever its name is. The by-name
                // SetParameterValue calls in DALNOREX_BerichtForm do not go through these
                // properties.
                return this.DataDefinition.ParameterFields[0];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Kopf2
        {
            get
            {
                return this.DataDefinition.ParameterFields[1];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Fus
        {
            get
            {
                return this.DataDefinition.ParameterFields[2];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_GastName
        {
            get
            {
                // GastName is at position 3 here, while DALNOREX_BerichtForm adds it fifth to
                // myFields.
                return this.DataDefinition.ParameterFields[3];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Plz
        {
            get
            {
                return this.DataDefinition.ParameterFields[4];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Ort
        {
            get
            {
                return this.DataDefinition.ParameterFields[5];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Adresse
        {
            get
            {
                return this.DataDefinition.ParameterFields[6];
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public IParameterField Parameter_ChinDate
        {
            get
            {
                return this.DataDefinition.ParameterFields[7];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Nst
        {
            get
            {
                return this.DataDefinition.ParameterFields[8];
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IParameterField Parameter_Kosten
        {
            get
            {
                // Kosten is last, at position 9. DALNOREX_BerichtForm passes it as text already
                // ending in " €", for example "12,50 €".
                return this.DataDefinition.ParameterFields[9];
            }
        }
    }
}
