/*
 * Holds one table, TabelleNst, created with an int column Nst and a bool column Gast. The table's
 * GetRowType and NewRowFromBuilder overrides make it build TabelleNstRow rows, which lets the
 * indexer cast each row and lets the row properties read the two columns by name.
 */
namespace DALNOREX
{
    using System;
    using System.Data;

    /// <summary>
    /// Typed data set of the GDEOBI database. Only TabelleNst is typed, and of its columns only Nst
    /// and Gast; Fill adds the other columns as the database gives them.
    /// </summary>
    public class GDEOBIDataSet : DataSet
    {
        public readonly TabelleNstDataTable TabelleNst = new TabelleNstDataTable();

        public GDEOBIDataSet()
        {
            this.DataSetName = "GDEOBIDataSet";
            // Adding the table makes it reachable as Tables["TabelleNst"], the name given in its
            // constructor.
            this.Tables.Add(this.TabelleNst);
        }

        public class TabelleNstDataTable : DataTable
        {
            public TabelleNstDataTable() : base("TabelleNst")
            {
                this.Columns.Add("Nst", typeof(int));
                this.Columns.Add("Gast", typeof(bool));
            }

            public int Count
            {
                // Counts every row in Rows, including rows marked deleted but not yet removed.
                get { return this.Rows.Count; }
            }

            public TabelleNstRow this[int index]
            {
                get { return (TabelleNstRow)this.Rows[index]; }
            }

            protected override Type GetRowType()
            {
                return typeof(TabelleNstRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TabelleNstRow(builder);
            }
        }

        public class TabelleNstRow : DataRow
        {
            internal TabelleNstRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int Nst
            {
                // A DBNull cell makes this cast throw InvalidCastException, and Gast behaves the
                // same way.
                get { return (int)this["Nst"]; }
            }

            public bool Gast
            {
                get { return (bool)this["Gast"]; }
            }
        }
    }
}
