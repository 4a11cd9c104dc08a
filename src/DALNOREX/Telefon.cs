/*
 * Writes telephone-system job rows into the TabAuftraege table of the database named by
 * DALNOREX_Mainform.Conf.GDE_Connectionstring. Each public method sets the shared private fields
 * and calls bildeSatz, which inserts one row from whatever those fields hold at that moment; some
 * methods change Typ between calls to write several rows. Fields are never cleared, so Para1 and
 * Para2 carry into later rows.
 */
using Microsoft.Win32;
using System;
using System.Data.OleDb;
using System.IO.Ports;
using System.Windows.Forms;
namespace DALNOREX
{
	public class Telefon
	{
		public Telefon()
		{
		}
		private void bildeSatz()
		{
			// Each call opens its own connection; the finally block closes it on every path,
			// including the early return.
			OleDbConnection oleDbConnection = new OleDbConnection();
			try
			{
				oleDbConnection.ConnectionString = DALNOREX_Mainform.Conf.GDE_Connectionstring;
				oleDbConnection.Open();

				string countQuery;
				// When IsFias is false, a type-71 row is skipped if the table already holds more
				// than two rows of any type: three pending rows skip it, two let it through.
				if (this.Typ == 71 && !DALNOREX_Mainform.IsFias)
				{
					countQuery = "SELECT COUNT(*) FROM TabAuftraege";
					OleDbCommand countCommand = new OleDbCommand(countQuery, oleDbConnection);
					int anzahlAufträge = Convert.ToInt32(countCommand.ExecuteScalar());
					if (anzahlAufträge > 2)
					{
						return;
					}
				}
				string query = "INSERT INTO TabAuftraege (Typ,Nst,GastName,W_Zeit,Para_1,Para_2,Para_3,Para_4) VALUES (?,?,?,?,?,?,?,?)";
				OleDbCommand insertCommand = new OleDbCommand(query, oleDbConnection);
				insertCommand.Parameters.AddWithValue("@Typ", this.Typ);
				insertCommand.Parameters.AddWithValue("@Nst", this.Nst);
				// Null text fields are stored as empty strings, and the time as culture-formatted
				// text with a trailing space.
				insertCommand.Parameters.AddWithValue("@GastName", this.Name ?? "");
				insertCommand.Parameters.AddWithValue("@W_Zeit", this.Zeit.ToString() + " ");
				insertCommand.Parameters.AddWithValue("@Para_1", this.Para1 ?? "");
				insertCommand.Parameters.AddWithValue("@Para_2", this.Para2 ?? "");
				insertCommand.Parameters.AddWithValue("@Para_3", this.Para3 ?? "");
				insertCommand.Parameters.AddWithValue("@Para_4", this.Para4 ?? "");
				insertCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				// Errors are shown and swallowed, so callers still return true.
				MessageBox.Show(ex.ToString(), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				oleDbConnection.Close();
			}
		}
		public bool TelCheckIn(int nst, string name, bool AmtBer, bool DwBer, bool ZiZiBer, int Sprache)
		{
			if (nst > 0)
			{
				// Writes a type-61 row, then type 67 when AmtBer is false, then type 69 only when
				// DwBer or ZiZiBer is false.
				this.Typ = 61;
				this.Nst = nst;
				this.Name = name;
				this.Zeit = DateTime.Now;
				this.Para2 = Sprache.ToString();
				this.bildeSatz();
				if (!AmtBer)
				{
					this.Typ = 67;
					this.bildeSatz();
				}
				if (!DwBer || !ZiZiBer)
				{
					// DwBer adds 1 and ZiZiBer adds 10; since one flag is false here, Para1
					// becomes "0", "1" or "10".
					this.DidRtr = 0;
					if (DwBer)
					{
						this.DidRtr = 1;
					}
					if (ZiZiBer)
					{
						this.DidRtr += 10;
					}
					this.Para1 = this.DidRtr.ToString();
					this.Typ = 69;
					this.bildeSatz();
				}
				DALNOREX_Mainform.Meldung("Nst " + nst.ToString() + " " + name + " eingecheckt.", false);
			}
			return true;
		}
		public bool Update(int nst, string name, bool AmtBer, bool DwBer, bool ZiZiBer, int Sprache)
		{
			if (nst > 0)
			{
				// An update always writes three rows: 62, then 67 or 68 by AmtBer, then 69.
				this.Typ = 62;
				this.Nst = nst;
				this.Name = name;
				this.Zeit = DateTime.Now;
				this.Para2 = Sprache.ToString();
				this.bildeSatz();
				if (!AmtBer)
				{
					this.Typ = 67;
				}
				else
				{
					this.Typ = 68;
				}
				this.bildeSatz();
				// All four codes can occur here; both flags true gives 11.
				this.DidRtr = 0;
				if (DwBer)
				{
					this.DidRtr = 1;
				}
				if (ZiZiBer)
				{
					this.DidRtr += 10;
				}
				this.Para1 = this.DidRtr.ToString();
				this.Typ = 69;
				this.bildeSatz();
				DALNOREX_Mainform.Meldung("Nst " + nst.ToString() + " " + name + " Daten geändert", false);
			}
			return true;
		}
		public bool TelCheckOut(int nst)
		{
			if (nst > 0)
			{
				this.Typ = 60;
				this.Nst = nst;
				this.Name = "";
				this.Zeit = DateTime.Now;
				this.bildeSatz();
				DALNOREX_Mainform.Meldung("Nst " + nst.ToString() + " ausgecheckt.", false);
			}
			return true;
		}
		public bool LoescheNachricht(int nst)
		{
			if (nst > 0)
			{
				this.Typ = 64;
				this.Nst = nst;
				this.Name = "";
				this.Zeit = DateTime.Now;
				this.bildeSatz();
				DALNOREX_Mainform.Meldung("Nst " + nst.ToString() + " Nachricht gelöscht.", false);
			}
			return true;
		}
		public bool SendeNachricht(int nst, string text)
		{
			if (nst > 0)
			{
				this.Typ = 63;
				this.Nst = nst;
				this.Name = "";
				this.Zeit = DateTime.Now;
				this.bildeSatz();
				DALNOREX_Mainform.Meldung("Nst " + nst.ToString() + " Nachricht gesendet.", false);
			}
			return true;
		}
		public bool SetzeWeckzeit(int nst, int stunde, int minute)
		{
			if (nst > 0)
			{
				this.Typ = 65;
				this.Nst = nst;
				this.Name = "";
				// Compared as minutes since midnight: at 22:30 (1350), a 06:15 wake time (375)
				// falls on the next day, while a time equal to now stays today.
				int weckMinuten = stunde * 60 + minute;
				int jetztMinuten = DateTime.Now.Hour * 60;
				DateTime now = DateTime.Now;
				DateTime weckTag;
				if (weckMinuten < jetztMinuten + now.Minute)
				{
					now = DateTime.Now;
					weckTag = now.AddDays(1.0);
				}
				else
				{
					weckTag = DateTime.Now;
				}
				// An hour above 23 or minute above 59 throws here, before any row is written.
				this.Zeit = new DateTime(weckTag.Year, weckTag.Month, weckTag.Day, stunde, minute, 0);
				this.bildeSatz();
				DALNOREX_Mainform.Meldung("Nst " + nst.ToString() + " Weckruf gesetzt." + stunde.ToString() + ":" + minute.ToString(), DALNOREX_Mainform.Conf.WeckRufDatenAnz);
			}
			return true;
		}
		public bool LoeschWeckruf(int nst)
		{
			if (nst > 0)
			{
				this.Typ = 66;
				this.Nst = nst;
				this.Name = "";
				this.Zeit = DateTime.Now;
				this.bildeSatz();
				// The logged time is when the deletion was requested.
				DALNOREX_Mainform.Meldung("Nst " + nst.ToString() + " Weckruf gelöscht um " + this.Zeit.ToString("HH:mm"), DALNOREX_Mainform.Conf.WeckRufDatenAnz);
			}
			return true;
		}
		public bool GetPhoneState(int nst)
		{
			if (nst > 0)
			{
				this.Typ = 71;
				this.Nst = nst;
				this.Zeit = DateTime.Now;
				this.bildeSatz();
			}
			return true;
		}
		public bool GetGuestData(int nst)
		{
			if (nst > 0)
			{
				this.Typ = 72;
				this.Nst = nst;
				this.Zeit = DateTime.Now;
				this.bildeSatz();
			}
			return true;
		}
		/// <summary>
		/// Shared between calls; each public method overwrites only some of these before bildeSatz
		/// reads them all.
		/// </summary>
		private int Typ;
		private int Nst;
		private int DidRtr;
		private string Name;
		private DateTime Zeit;
		private string Para1 = "";
		private string Para2 = "";
		private string Para3 = "";
		private string Para4 = "";
	}
}
