// Stand-in for the Jet engine's OleDb command (see OleDbConnection.cs): runs the given SQL text
// through Mono.Data.Sqlite. Only the members DatabaseManager calls.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbCommand
	{
		private SqliteCommand cmdSqlite;

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			cmdSqlite = new SqliteCommand(cmdText, connection.cnnSqlite);
		}

		public int ExecuteNonQuery()
		{
			return cmdSqlite.ExecuteNonQuery();
		}

		public OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new OleDbDataReader(cmdSqlite.ExecuteReader(behavior));
		}
	}
}
