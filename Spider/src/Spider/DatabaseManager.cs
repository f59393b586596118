/*
 * Stores and looks up download, share and packet records in a local Jet database file through
 * OleDb. Each SQL statement is built as a string, with single quotes doubled and NUL characters
 * removed from text values. Every public call opens its own connection, runs one statement and
 * closes it, so calls share nothing but the fixed file path. AnalyzePacket asks CheckPacket
 * whether a Packets row exists for a title, user and network, and calls AddPacket only when none
 * does. SearchPackets and GetPacketInfo read rows back into PacketInfo objects. Statement errors
 * are caught rather than thrown.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Spider.Components;

namespace Spider
{
	public class DatabaseManager
		{	
		/// <summary>
		/// A relative path, so the file is resolved against the process's current directory, not
		/// the executable's folder.
		/// </summary>
		private const string dbLocation = @"Data\data.db";

		public DatabaseManager()
			{ }

		/// <summary>
		/// Returns an empty string for null; otherwise doubles each single quote so the value stays
		/// inside a SQL string literal, and drops NUL characters, e.g. "Bob's" becomes "Bob''s".
		/// Several methods repeat the same Replace chain inline on values they do not null-check,
		/// so a null there throws NullReferenceException instead of becoming empty.
		/// </summary>
		private static string EscapeText(string text)
			{
			return text == null ? "" : text.Replace("'","''").Replace("\0","");
			}
		
		public void AddDownloadedPacket(string title, string file, long size, string source, string speed)
			{
			string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
			OleDbConnection cnn = new OleDbConnection(strConn);		
			// Values are positional, so the Downloads table's columns must follow this order:
			// title, file, size, date, source, speed. Size goes in unquoted as a number, and
			// DateTime.Now is turned into text with the current culture, so the stored date format
			// follows the machine's regional settings.
			string strQuery = "INSERT INTO Downloads VALUES('"+title.Replace("'","''").Replace("\0","")+"','"+file.Replace("'","''").Replace("\0","")+"',"+size+",'"+DateTime.Now+"','"+source.Replace("'","''").Replace("\0","")+"','"+EscapeText(speed)+"')";
			OleDbCommand cmd = new OleDbCommand(strQuery, cnn);
			// Open sits outside the try, so a failure to open the database reaches the caller;
			// only a failure of the insert itself is caught and printed.
			cnn.Open();
			try	{ cmd.ExecuteNonQuery(); }
			catch(Exception e)	{ Console.WriteLine(e.Message); }
			// Runs after the catch, so the connection is closed whether the insert succeeded or
			// was logged.
			cnn.Close();
			}

		public void DeleteSharedFile()
			{ }

		public void UpdateSharedFile()
			{ }

		public void GetSharedFiles()
			{ }

		public void AddSharedFile(string file, long size, int rating)
			{	
			string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
			OleDbConnection cnn = new OleDbConnection(strConn);		
			// Positional insert into Share: file, size, rating; a rating or size of 0 is stored as
			// is.
			string strQuery = "INSERT INTO Share VALUES('"+file.Replace("'","''").Replace("\0","")+"',"+size+","+rating+")";
			OleDbCommand cmd = new OleDbCommand(strQuery, cnn);
			cnn.Open();
			try	{ cmd.ExecuteNonQuery(); }
			catch(Exception e)	{ Console.WriteLine(e.Message); }
			cnn.Close();		
			}

		public bool IsPacketDownloadedAlready(string title)
			{
			string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
			OleDbConnection cnn = new OleDbConnection(strConn);		
			// Matches on Title alone, so a title downloaded from any source or network counts as
			// downloaded.
			string strQuery = "SELECT Title FROM Downloads WHERE (Title = '"+(title.Replace("'","''").Replace("\0",""))+"')";
			OleDbCommand cmd = new OleDbCommand(strQuery, cnn);
			try
				{
				cnn.Open();
				// CloseConnection ties the connection to the reader, so closing the reader
				// closes it, also when rows exist.
				OleDbDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);	
				// Only whether any row exists matters; the count and the contents are never read.
				bool bDownloaded = myReader.HasRows;
				myReader.Close();	
				return bDownloaded;
				}
			catch(Exception)
				{					
				}
			// Reached only when the check fails: the title then counts as downloaded, so a filter
			// that skips downloaded packets does not fetch it again.
			return true;
			}	

		/// <summary>
		/// Returns -1 when no row matches title, user and network and the offer was newly inserted,
		/// and -2 when the lookup fails, so nothing is inserted. Otherwise it returns the whole days
		/// since the row was first seen, so 0 means it was first seen today and was not inserted again.
		/// </summary>
		public int AnalyzePacket(string title, string size, string pack, string downloads, string user, string channel, string network, string max, string min, string record)
			{
			int ret = CheckPacket(title, user, network);

			if(ret == -1)
				{
				#region Save to Database
				AddPacket(title, size, pack, downloads, user, channel, network, "", max, min, record, 0);
				#endregion
				}
			return ret;
			}

		/// <summary>
		/// Works like the string overload but keys the lookup on strServer as the user, and also
		/// stores the packet's type and rating, where the other overload stores an empty type and
		/// rating 0.
		/// </summary>
		public int AnalyzePacket(PacketInfo packet)
			{
			int ret = CheckPacket(packet.strTitle, packet.strServer, packet.strNetwork);

			if(ret == -1)
				{
				#region Save to Database
				AddPacket(packet.strTitle, packet.strSize, packet.strPack, packet.strDownloads, packet.strServer, packet.strChannel, packet.strNetwork, packet.strType, packet.strMaxSpeed, packet.strMinSpeed, packet.strRecord, packet.intRating);
				#endregion
				}
			return ret;
			}

		private void AddPacket(string title, string size, string pack, string downloads, string user, string channel, string network, string type, string maxspeed, string minspeed, string record, int rating)
			{
			string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
			OleDbConnection cnn = new OleDbConnection(strConn);		
			// A new row gets the same moment for first and last seen, so a fresh packet shows no
			// gap between them.
			DateTime dDate = DateTime.Now;				
			DateTime dtLast = dDate;
			// Values are positional, so Packets' columns must follow this order: title, size,
			// pack, downloads, user, channel, network, first seen, last seen, type, max speed, min
			// speed, record, rating. Title, user, channel and network must be non-null; the other
			// text values may be null and are stored as empty strings.
			string strQuery = "INSERT INTO Packets VALUES('"+title.Replace("'","''").Replace("\0","")+"','"+EscapeText(size)+"','"+EscapeText(pack)+"','"+EscapeText(downloads)+"','"+user.Replace("'","''").Replace("\0","")+"','"+channel.Replace("'","''").Replace("\0","")+"','"+network.Replace("'","''").Replace("\0","")+"','"+dDate+"','"+dtLast+"','"+EscapeText(type)+"','"+EscapeText(maxspeed)+"','"+EscapeText(minspeed)+"','"+(record == null ? "" : record.Replace("'","''").Replace("\0",""))+"',"+rating+")";
			OleDbCommand cmd = new OleDbCommand(strQuery, cnn);
			cnn.Open();
			try	{ cmd.ExecuteNonQuery(); }
			catch(Exception e)	{ Console.WriteLine(e.Message); }		
			cnn.Close();	
			}

		public PacketInfoCollection SearchPackets(string strQuery)
			{
			PacketInfoCollection ret = new PacketInfoCollection();
			// A null or empty query returns an empty collection without opening the database.
			if(strQuery != "" && strQuery != null)
				{
				string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
				OleDbConnection cnn = new OleDbConnection(strConn);
				
				string strExec = "SELECT * FROM Packets WHERE (";				
				// Blank entries are dropped, so "divx  movie" gives two terms and the statement
				// becomes WHERE ((Title LIKE '%divx%') AND (Title LIKE '%movie%')). A query made
				// only of spaces leaves the parentheses empty; that statement fails and the result
				// stays empty.
				string[] strSplit = strQuery.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);		
				for (int i = 0; i < strSplit.Length; i++) 
					{	
					string sp = strSplit[i];		
					if (sp != "")
						{
						strExec = strExec + "(Title LIKE '%"+EscapeText(sp)+"%')";				
						// AND goes between terms only, so every term must appear somewhere in
						// Title, in any order.
						if (i != (strSplit.Length-1))	
							strExec += " AND ";						
						}
					}		
				strExec += ")";

				OleDbCommand cmd = new OleDbCommand(strExec, cnn);
				try	
					{ 
					cnn.Open();
					OleDbDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);			
					if(myReader.HasRows)
						{
						while(myReader.Read())
							{					
							// The casts expect no NULL in these columns; a DBNull value throws,
							// and the catch ends the read with the rows added so far kept in the
							// result.
							DateTime first = (DateTime) myReader["FirstSeen"];
							DateTime last = (DateTime) myReader["LastSeen"];
							int rating = (int) myReader["Rating"];
                                        
							string title = (string) myReader["Title"];
							string size = (string) myReader["Size"];
							string pack = (string) myReader["Pack"];
							string downloads = (string) myReader["Downloads"];
							string user = (string) myReader["User"];
							string channel = (string) myReader["Channel"];
							string network = (string) myReader["Network"];
							string type = (string) myReader["Type"];
							string maxspeed = (string) myReader["MaxSpeed"];
							string minspeed = (string) myReader["MinSpeed"];
							string record = (string) myReader["Record"];
					
							PacketInfo pinfo = new PacketInfo(title, size, pack, downloads, user, channel, network, maxspeed, minspeed, record);
							pinfo.intRating = rating;
							pinfo.lastSeen = last;
							pinfo.firstSeen = first;
							ret.Add(pinfo);	
							}					
						}
					myReader.Close();	
					}
				catch(Exception e)	
					{ Console.WriteLine(e.Message); }					
				}
			return ret;
			}
		
		private int CheckPacket(string title, string user, string network)
			{
			// -1 stands for "no row"; it is replaced by the age in days when a row is read, or by
			// -2 when the query fails.
			int ret = -1;	
				
			string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
			OleDbConnection cnn = new OleDbConnection(strConn);		
			string strQuery = "SELECT FirstSeen FROM Packets WHERE (Title = '"+title.Replace("'","''").Replace("\0","")+"' AND User = '"+user.Replace("'","''").Replace("\0","")+"' AND Network = '"+network.Replace("'","''").Replace("\0","")+"')";
			OleDbCommand cmd = new OleDbCommand(strQuery, cnn);
			try
				{
				cnn.Open();
				OleDbDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				if(myReader.HasRows)
					{
					// If several rows match, the last one read decides the result.
					while(myReader.Read())
						{											
						DateTime firstseen = (DateTime) myReader["FirstSeen"];
						// Days counts whole days only: a row first seen 30 hours ago gives 1, one
						// seen 23 hours ago gives 0.
						TimeSpan ts = DateTime.Now-firstseen;
						ret = ts.Days;
						}
					}
				myReader.Close();	
				}
			catch(Exception e)	{ Console.WriteLine(e.Message); ret = -2; }	
			
			return ret;
			}

		/// <summary>
		/// Returns the PacketInfo from the parameterless constructor when no row matches or the
		/// read fails; when several rows match, the last row read is returned.
		/// </summary>
		public PacketInfo GetPacketInfo(string title, string user, string network)
			{
			PacketInfo pinfo = new PacketInfo();
			string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
			OleDbConnection cnn = new OleDbConnection(strConn);		
			string strQuery = "SELECT * FROM Packets WHERE (Title = '"+title.Replace("'","''").Replace("\0","")+"' AND User = '"+user.Replace("'","''").Replace("\0","")+"' AND Network = '"+network.Replace("'","''").Replace("\0","")+"')";
			OleDbCommand cmd = new OleDbCommand(strQuery, cnn);
			try
				{
				cnn.Open();
				OleDbDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				if(myReader.HasRows)
					{
					while(myReader.Read())
						{
						DateTime first = (DateTime) myReader["FirstSeen"];
						DateTime last = (DateTime) myReader["LastSeen"];
						int rating = (int) myReader["Rating"];
						string size = (string) myReader["Size"];
						string pack = (string) myReader["Pack"];
						string downloads = (string) myReader["Downloads"];
						string channel = (string) myReader["Channel"];
						string type = (string) myReader["Type"];
						string maxspeed = (string) myReader["MaxSpeed"];
						string minspeed = (string) myReader["MinSpeed"];
						string record = (string) myReader["Record"];
					
						// Title, user and network come from the arguments rather than from the
						// row, so they keep the caller's exact text.
						pinfo = new PacketInfo(title, size, pack, downloads, user, channel, network, maxspeed, minspeed, record);
						pinfo.intRating = rating;
						pinfo.lastSeen = last;
						pinfo.firstSeen = first;
						}
					}
				myReader.Close();	
				}
			catch(Exception e)	{ Console.WriteLine(e.Message); }	
			
			return pinfo;
			}

		private void UpdatePacket(string title, string user, string network)
			{
			string strConn ="Jet OLEDB:Registry Path=;Data Source="+dbLocation+";Jet OLEDB:System database=;Jet OLEDB:Global Bulk Transactions=1;User ID=Admin;Provider=Microsoft.Jet.OLEDB.4.0;Jet OLEDB:Don't Copy Locale on Compact=False;Jet OLEDB:SFP=False;Jet OLEDB:Encrypt Database=False;Jet OLEDB:Engine Type=5;Jet OLEDB:Compact Without Replica Repair=False;Jet OLEDB:Global Partial Bulk Ops=2;Extended Properties=;Mode=Share Deny None;Jet OLEDB:Create System Database=False;Jet OLEDB:Database Locking Mode=1";		
			OleDbConnection cnn = new OleDbConnection(strConn);		
			string strQuery = "SELECT Date FROM Packets WHERE (Title = '"+title.Replace("'","''").Replace("\0","")+"' AND User = '"+user.Replace("'","''").Replace("\0","")+"' AND Network = '"+network.Replace("'","''").Replace("\0","")+"')";
			OleDbCommand cmd = new OleDbCommand(strQuery, cnn);
			try
				{
				cnn.Open();
				OleDbDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				if(myReader.HasRows)
					{
					while(myReader.Read())
						{

						}
					}
				myReader.Close();	
				}
			catch{ }
			}		

		private void RemovePacket()
			{ }
		}
}
