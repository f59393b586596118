// Stand-in for the Jet engine's OleDb reader (see OleDbConnection.cs): reads rows from
// Mono.Data.Sqlite and gives back what Jet would: date columns as DateTime (the SQL writes them
// in the current culture's format), INT columns such as Rating as int, text as string.
using System;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbDataReader
	{
		private SqliteDataReader rdrSqlite;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			rdrSqlite = reader;
		}

		public bool HasRows
		{
			get { return rdrSqlite.HasRows; }
		}

		public object this[string name]
		{
			get
			{
				int i = rdrSqlite.GetOrdinal(name);
				if(rdrSqlite.IsDBNull(i))
					return DBNull.Value;
				// SQLite keeps the date as the text the SQL gave; Jet parsed it in the current culture.
				if(rdrSqlite.GetFieldType(i) == typeof(DateTime))
					return DateTime.Parse(rdrSqlite.GetString(i), CultureInfo.CurrentCulture);
				return rdrSqlite.GetValue(i);
			}
		}

		public bool Read()
		{
			return rdrSqlite.Read();
		}

		public void Close()
		{
			rdrSqlite.Close();
		}
	}
}
