// Stand-in for the Jet engine (Microsoft.Jet.OLEDB.4.0), which only Windows has, and for Mono's
// System.Data.OleDb, which throws NotImplementedException: the connection DatabaseManager opens,
// handed on to Mono.Data.Sqlite over Debian's libsqlite3. Only the members DatabaseManager calls.
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection
	{
		internal SqliteConnection cnnSqlite;

		/// <summary>
		/// Takes the Data Source of the connection string; a '\' in it is a folder separator, as
		/// Jet takes it. The other keys are Jet's and mean nothing here.
		/// </summary>
		public OleDbConnection(string connectionString)
		{
			string strSource = "";
			foreach(string strPart in connectionString.Split(';'))
			{
				int intEquals = strPart.IndexOf('=');
				if(intEquals > 0 && String.Compare(strPart.Substring(0, intEquals).Trim(), "Data Source", true) == 0)
					strSource = strPart.Substring(intEquals + 1).Trim();
			}
			strSource = strSource.Replace('\\', Path.DirectorySeparatorChar);
			// Jet opens an existing file only; it never makes a new database.
			cnnSqlite = new SqliteConnection("Data Source=" + strSource + ";FailIfMissing=True");
		}

		public void Open()
		{
			cnnSqlite.Open();
		}

		public void Close()
		{
			cnnSqlite.Close();
		}
	}
}
