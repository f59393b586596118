/*
 * Tests for DatabaseManager. Each test works in its own WorkFolder holding a fresh copy of the
 * database. Row opens the same file directly through SQLite, loaded by assembly-qualified name at
 * runtime, both to check what DatabaseManager wrote and to change rows behind its back. Packet
 * builds one fixed offer, so repeated calls hit the same title, user and network key.
 */
using System;
using System.Data;
using System.IO;
using Xunit;
using Spider.Components;

namespace Spider.Tests
{
	/// <summary>
	/// DatabaseManager on a copy of the program's own Data/data.db, through the Jet stand-in.
	/// </summary>
	public class DatabaseTests
	{
		private static WorkFolder DatabaseFolder()
		{
			// The folder is created before the database is copied; the caller's using disposes it.
			WorkFolder folder = new WorkFolder();
			WorkFolder.CopyDatabase();
			return folder;
		}

		/// <summary>Runs SQL on the data file straight through SQLite; gives the first row or null.</summary>
		private static object[] Row(string strSql)
		{
			// If the assembly cannot be found, Type.GetType returns null and CreateInstance
			// throws.
			IDbConnection cnn = (IDbConnection) Activator.CreateInstance(Type.GetType("Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756"));
			// This is a relative path, so it resolves against the process's current directory.
			cnn.ConnectionString = "Data Source=" + Path.Combine("Data", "data.db");
			cnn.Open();
			try
			{
				IDbCommand cmd = cnn.CreateCommand();
				cmd.CommandText = strSql;
				IDataReader rdr = cmd.ExecuteReader();
				object[] row = null;
				// Only the first row is read. A statement with no result set, such as an UPDATE,
				// gives null.
				if(rdr.Read())
				{
					row = new object[rdr.FieldCount];
					rdr.GetValues(row);
				}
				rdr.Close();
				return row;
			}
			finally { cnn.Close(); }
		}

		private static PacketInfo Packet(string title)
		{
			// These are positional. The tests read "350M" back as strSize, "#5" as strPack and the
			// last value as strRecord.
			PacketInfo packet = new PacketInfo(title, "350M", "#5", "12", "Bot", "#chan", "net", "40kB/s", "1kB/s", "90kB/s");
			packet.strType = "XDCC";
			packet.intRating = 3;
			return packet;
		}

		[Fact]
		public void AnalyzePacketStoresNewPacketThenGivesDaysSinceFirstSeen()
		{
			using(DatabaseFolder())
			{
				DatabaseManager dbm = new DatabaseManager();
				// −1 marks an offer not yet stored; the second call gives 0 days since it was
				// first seen.
				Assert.Equal(-1, dbm.AnalyzePacket(Packet("Bob's Show")));
				Assert.Equal(0, dbm.AnalyzePacket(Packet("Bob's Show")));
				// The key is title, user and network: another bot's offer is new.
				Assert.Equal(-1, dbm.AnalyzePacket("Bob's Show", "350M", "#5", "12", "OtherBot", "#chan", "net", "", "", ""));

				// FirstSeen is written as DateTime's current-culture text, the form the reader
				// parses back, three days earlier.
				Row("UPDATE Packets SET FirstSeen = '" + DateTime.Now.AddDays(-3) + "' WHERE User = 'Bot'");
				Assert.Equal(3, dbm.AnalyzePacket(Packet("Bob's Show")));
			}
		}

		[Fact]
		public void GetPacketInfoGivesStoredPacketAndDefaultForUnknown()
		{
			using(DatabaseFolder())
			{
				DatabaseManager dbm = new DatabaseManager();
				dbm.AnalyzePacket(Packet("Some File"));

				PacketInfo info = dbm.GetPacketInfo("Some File", "Bot", "net");
				Assert.Equal("350M", info.strSize);
				Assert.Equal("#5", info.strPack);
				Assert.Equal("90kB/s", info.strRecord);
				Assert.Equal(3, info.intRating);
				// The first sighting is within 5 seconds of now, and with one sighting FirstSeen
				// equals LastSeen.
				Assert.True((DateTime.Now - info.firstSeen).TotalSeconds < 5);
				Assert.Equal(info.firstSeen, info.lastSeen);

				// An unknown key still returns an object, with a null title.
				Assert.Null(dbm.GetPacketInfo("Some File", "Bot", "othernet").strTitle);
			}
		}

		[Fact]
		public void SearchPacketsNeedsEveryWordAndGivesNothingForEmptyQuery()
		{
			using(DatabaseFolder())
			{
				DatabaseManager dbm = new DatabaseManager();
				dbm.AnalyzePacket(Packet("Big Buck Bunny 1080p"));
				dbm.AnalyzePacket(Packet("Big Fish"));

				// Every space-separated word must be in the title, in any order and any case; the
				// double space is harmless. "big" alone matches both titles.
				PacketInfoCollection found = dbm.SearchPackets("bunny  big");
				Assert.Equal(1, found.Count);
				Assert.Equal("Big Buck Bunny 1080p", found[0].strTitle);
				Assert.Equal(3, found[0].intRating);
				Assert.Equal(2, dbm.SearchPackets("big").Count);

				// Empty, null and blank queries return an empty collection rather than throwing.
				Assert.Equal(0, dbm.SearchPackets("").Count);
				Assert.Equal(0, dbm.SearchPackets(null).Count);
				Assert.Equal(0, dbm.SearchPackets("   ").Count);
			}
		}

		[Fact]
		public void DownloadedPacketIsKnownAndLeavesFileFreeForNextWrite()
		{
			using(DatabaseFolder())
			{
				DatabaseManager dbm = new DatabaseManager();
				Assert.False(dbm.IsPacketDownloadedAlready("Bob's File"));
				dbm.AddDownloadedPacket("Bob's File", "bobs.avi", 1024, "Bot", "40kB/s");
				Assert.True(dbm.IsPacketDownloadedAlready("Bob's File"));

				// The reader of the check above must not keep the file locked.
				dbm.AddDownloadedPacket("Other File", "other.avi", 2048, "Bot", null);
				Assert.True(dbm.IsPacketDownloadedAlready("Other File"));
				// "Bob" is not found, so the lookup matches the whole title, not a prefix.
				Assert.False(dbm.IsPacketDownloadedAlready("Bob"));
			}
		}

		[Fact]
		public void AddSharedFileStoresFileSizeAndRating()
		{
			using(DatabaseFolder())
			{
				// 5,000,000,000 is past Int32's range, so the size comes back from SQLite as a
				// long.
				new DatabaseManager().AddSharedFile("Bob's file.avi", 5000000000L, 4);
				Assert.Equal(new object[] { "Bob's file.avi", 5000000000L, 4 }, Row("SELECT File, Size, Rating FROM Share"));
			}
		}
	}
}
