/*
 * Opens the database named in the configured connection string and reports its schema version. The
 * path is split out of the string, replaced by a default Jet file if parsing fails, or by a
 * user-chosen file if it is missing; the rebuilt string is written back to Conf and DBOK records
 * the outcome.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
namespace DALNOREX
{
	internal class TesteUpdate
	{
		public TesteUpdate()
		{
		}
		public string Version()
		{
			string abfrage = "";
			string dataSource = DALNOREX_Mainform.Conf.GDE_Connectionstring;
			string connectionstring = DALNOREX_Mainform.Conf.GDE_Connectionstring;
			// "Provider=P;Data Source=C:\x.mdb;Mode=Share" yields prefix "Provider=P;Data
			// Source=", path "C:\x.mdb" and rest ";Mode=Share".
			int startIndex 
				= dataSource.IndexOf("Source=", 0) + "Source=".Length;
			int ende;
			// The settings after the path, from its ';' on, are kept.
			string rest = ";";
			try
			{
				dataSource 
					= dataSource.Remove(0, startIndex);
				// With no ';' after the path, IndexOf returns -1 and Substring throws into the
				// fallback.
				ende = dataSource.IndexOf(";", 0);
				rest = dataSource.Substring(ende);
				dataSource = dataSource.Substring(0, ende);
				dataSource = dataSource.Replace(";", "");
				connectionstring 
					= connectionstring.Substring(0, startIndex);
			}
			catch
			{
				connectionstring 
					= "Provider=Microsoft.Jet.OLEDB.4.0;"
					+ "Data Source=";
				dataSource 
					= Environment.GetFolderPath(
						Environment.SpecialFolder.CommonProgramFiles) 
					+ "\\GDEOBI.mdb";
			}

			FileInfo datenbankDatei = new FileInfo(dataSource);

			DialogResult rc = DialogResult.None;
			if (!datenbankDatei.Exists)
			{
				OpenFileDialog fileLoc = new OpenFileDialog();
				fileLoc.Title 
					= "Geben Sie den Datenbanknamen ein.";
				fileLoc.CheckFileExists = true;
				fileLoc.InitialDirectory 
					= DALNOREX_Mainform.Pfad;
				fileLoc.DefaultExt = "mdb";
				fileLoc.CheckPathExists = true;
				fileLoc.FileName = @"GDEOBI.mdb";
				rc = fileLoc.ShowDialog();
				if (rc == DialogResult.OK)
				{
					dataSource = fileLoc.FileName;
				}
				else
				{
					// Cancelling returns before Conf or DBOK are touched.
					return "DB ERRROR";
				}
			}
			// Removing the setting from rest first keeps repeated calls from duplicating it.
			DALNOREX_Mainform.Conf.GDE_Connectionstring
				= connectionstring + dataSource 
				+ "; Persist Security Info = True" + rest.Replace("; Persist Security Info = True", "");
			OleDbConnection oleDbConnection 
				= new OleDbConnection();
			abfrage = "SELECT * FROM Tab_Version";
			OleDbCommand oleDbCommand 
				= new OleDbCommand(abfrage, oleDbConnection);
			try
			{
				oleDbConnection.ConnectionString 
					= DALNOREX_Mainform.Conf.GDE_Connectionstring;
				oleDbConnection.Open();
				OleDbDataReader oleDbDataReader 
					= oleDbCommand.ExecuteReader();
				if (oleDbDataReader.Read())
				{
					this.myVersion 
						= Convert.ToInt32(
							oleDbDataReader["Version"].ToString());
				}
				else
				{
					DateTime now = DateTime.Now;
					this.myVersion 
						= Convert.ToInt32(
							DALNOREX_Mainform.Version.Substring(
								0, 
								DALNOREX_Mainform.Version.IndexOf('.')));
					string query 
						= "INSERT INTO Tab_Version (Version,Datum) VALUES (" 
						+ this.myVersion + ",'" + now + " ')";
					OleDbCommand insertCommand 
						= new OleDbCommand(query, oleDbConnection);
					insertCommand.ExecuteNonQuery();
				}
				oleDbDataReader.Close();
				DALNOREX_Mainform.DBOK = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(
					ex.ToString() 
					+ " Fehler beim Lesen der Datenbankversion.", 
					"ERROR", 
					MessageBoxButtons.OK, 
					MessageBoxIcon.Hand, 
					MessageBoxDefaultButton.Button1);
				DALNOREX_Mainform.DBOK = false;
			}
			finally
			{
				oleDbConnection.Close();
			}
			// If a failure comes before myVersion is assigned, this reports an earlier call's
			// value, or 0 on a fresh instance.
			return "DB Version " + this.myVersion;
		}
		private int myVersion;
	}
}
