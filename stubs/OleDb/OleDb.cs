// Stand-in for System.Data.OleDb: Mono's OleDb throws NotImplementedException and this machine
// has no Jet/Access engine. Only the members DALNOREX calls, handing on to SQLite through
// Mono.Data.Sqlite. "Data Source" of the connection string is the database file; the Jet SQL
// is run as written, "DELETE * FROM" being the one Jet form SQLite does not read.
using System.Data;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        private string connectionString = "";

        public string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                foreach (string teil in value.Split(';'))
                {
                    string[] paar = teil.Split(new[] { '=' }, 2);
                    if (paar.Length == 2 && paar[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                    {
                        // Every key except Data Source is dropped, the Provider included, so no
                        // Jet engine is asked for. FailIfMissing makes Open fail on a missing file
                        // instead of letting SQLite create an empty one.
                        Inner.ConnectionString = "Data Source=" + paar[1].Trim() + ";Version=3;FailIfMissing=True";
                    }
                }
            }
        }

        public void Open() { Inner.Open(); }

        public void Close() { Inner.Close(); }
    }

    public class OleDbParameterCollection
    {
        private readonly SqliteCommand command;

        internal OleDbParameterCollection(SqliteCommand command) { this.command = command; }

        // OleDb binds "?" by position; the name is only a label, so the SQLite parameter is unnamed.
        public SqliteParameter AddWithValue(string parameterName, object value)
        {
            SqliteParameter parameter = new SqliteParameter();
            parameter.Value = value;
            command.Parameters.Add(parameter);
            return parameter;
        }
    }

    public class OleDbCommand
    {
        internal readonly SqliteCommand Inner;
        public readonly OleDbParameterCollection Parameters;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            Inner = new SqliteCommand(Jet(cmdText), connection.Inner);
            Parameters = new OleDbParameterCollection(Inner);
        }

        internal static string Jet(string sql)
        {
            // The pattern is anchored at the start of the text, so only a statement that begins
            // with DELETE * FROM is rewritten; the same form later in a batch is passed on
            // unchanged.
            return System.Text.RegularExpressions.Regex.Replace(sql, @"^\s*DELETE\s+\*\s+FROM", "DELETE FROM", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public object ExecuteScalar() { return Inner.ExecuteScalar(); }

        public int ExecuteNonQuery() { return Inner.ExecuteNonQuery(); }

        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(Inner.ExecuteReader()); }
    }

    public class OleDbDataReader
    {
        private readonly SqliteDataReader inner;

        internal OleDbDataReader(SqliteDataReader inner) { this.inner = inner; }

        public bool HasRows { get { return inner.HasRows; } }

        public object this[string name] { get { return inner[name]; } }

        public bool Read() { return inner.Read(); }

        public void Close() { inner.Close(); }
    }

    public class OleDbDataAdapter
    {
        internal readonly SqliteDataAdapter Inner;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            Inner = new SqliteDataAdapter(OleDbCommand.Jet(selectCommandText), selectConnection.Inner);
        }

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            Inner = new SqliteDataAdapter(selectCommand.Inner);
        }

        public int Fill(DataTable dataTable) { return Inner.Fill(dataTable); }

        public int Update(DataTable dataTable) { return Inner.Update(dataTable); }
    }

    public class OleDbCommandBuilder
    {
        private readonly SqliteCommandBuilder inner;

        public OleDbCommandBuilder(OleDbDataAdapter adapter) { inner = new SqliteCommandBuilder(adapter.Inner); }
    }
}
