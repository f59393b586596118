/*
 * Tracks file servers advertised in IRC channel messages, keeping one entry per nick. Ads are
 * parsed against a table of ad formats (FserveTypeArray); each FserveTypes in it holds the marker
 * strings around a format's trigger, send, queue, MOTD and note fields. ProcessFServeAdMessage
 * works out the format with GetFserveType, and GetFserveFromAd cuts each field out between its
 * start and end markers. The result is either added to the fserves collection or merged into the
 * existing entry by UpdateFServes. The manager listens to the collection's added and removed
 * events to keep its counts and re-raise them as OnFServeCreate and OnFServeRemoved, while updates
 * raise OnFServeUpdate directly.
 */
using System;

namespace FserveHandler
{
	public partial class FServeManager
	{
		/// <summary>
		/// FServeExists treats a null from this collection's string indexer as meaning there is no
		/// entry for that nick.
		/// </summary>
		internal FServeCollection fserves;
		private FserveTypes[] FserveTypeArray;
		/// <summary>
		/// Rises on every add and never falls, so removed servers are still counted.
		/// </summary>
		private int intTotalFileServers = 0;
		/// <summary>
		/// Rises on every add and falls on every remove.
		/// </summary>
		private int intTotalFileServersOnline = 0;

		public FServeManager()
		{
			InitializeFserveTypes();

			//create fserves collection (for FServes)
			fserves = new FServeCollection();
			fserves.OnFServeAdded += new FServeEventHandler(fserves_OnFServeAdded);
			this.fserves.OnFServeRemoved += new FServeEventHandler(fserves_OnFServeRemoved);
        }

		#region FserveTypes
		/// <summary>
		/// Mutable struct: the setter methods below change the value they are called on, so they
		/// must be called on the array element itself (FserveTypeArray[i].FserveSends(...));
		/// calling them on a copy held in a local variable leaves the table unchanged.
		/// </summary>
		public struct FserveTypes
		{
			private string strFserveName;
			public string FServeName
			{
				get{ return strFserveName;}
			}
			private string strIdentifier;
			public string Identifier
			{
				get{ return strIdentifier;}
			}
			private string strTriggerStartString;
			public string TriggerStartString
			{
				get{ return strTriggerStartString;}
			}
			private string strTriggerEndString;
			public string TriggerEndString
			{
				get{ return strTriggerEndString;}
			}		
			private string strTriggerSeparator;
			public string TriggerSeparator
			{
				get{ return strTriggerSeparator;}
			}
			private string strQueueStartString;
			public string QueueStartString
			{
				get{ return strQueueStartString;}
			}
			private string strQueueEndString;
			public string QueueEndString
			{
				get{ return strQueueEndString;}
			}
			private string strSendStartString;
			public string SendStartString
			{
				get{ return strSendStartString;}
			}
			private string strSendEndString;
			public string SendEndString
			{
				get{ return strSendEndString;}
			}
			private string strMOTDStartString;
			public string MOTDStartString
			{
				get{ return strMOTDStartString;}
			}
			private string strMOTDEndString;
			public string MOTDEndString
			{
				get{ return strMOTDEndString;}
			}
			private string strNoteStartString;
			public string NoteStartString
			{
				get{ return strNoteStartString;}
			}
			private string strNoteEndString;
			public string NoteEndString
			{
				get{ return strNoteEndString;}
			}

			/// <summary>
			/// Every marker starts as "" rather than null, so the null checks in GetTriggers,
			/// GetMOTD and GetNote only trip if a setter was passed null. An empty marker is found
			/// at index 0 by IndexOf, so an unset start marker counts as present in any ad.
			/// </summary>
			public FserveTypes(string fservename, string identifier)
			{
				strFserveName = fservename;
				strIdentifier = identifier;
				strTriggerStartString = "";
				strTriggerEndString = "";
				strTriggerSeparator = "";
				strSendStartString = "";
				strSendEndString = "";
				strQueueStartString = "";
				strQueueEndString = "";
				strNoteStartString = "";
				strNoteEndString = "";
				strMOTDStartString = "";
				strMOTDEndString = "";
			}

			/// <summary>
			/// The separator splits the text between the trigger markers into several triggers; a
			/// null separator leaves it as a single trigger (see GetTriggers).
			/// </summary>
			public void FserveTrigger(string trigger_start_string, string trigger_end_string, string trigger_separator)
			{
				strTriggerStartString = trigger_start_string;
				strTriggerEndString = trigger_end_string;
				strTriggerSeparator = trigger_separator;
			}

			public void FserveSends(string send_start_string, string send_end_string)
			{
				strSendStartString = send_start_string;
				strSendEndString = send_end_string;
			}

			public void FserveQueues(string queue_start_string, string queue_end_string)
			{
				strQueueStartString = queue_start_string;
				strQueueEndString = queue_end_string;
			}

			public void FserveNote(string note_start_string, string note_end_string)
			{
				strNoteStartString = note_start_string;
				strNoteEndString = note_end_string;
			}

			public void FserveMOTD(string motd_start_string, string motd_end_string)
			{
				strMOTDStartString = motd_start_string;
				strMOTDEndString = motd_end_string;
			}
		}
		#endregion
		#region FServeManager Events
		public delegate void FServeManagerEventHandler(FServe fs);
		public event FServeManagerEventHandler OnFServeCreate;
		public event FServeManagerEventHandler OnFServeUpdate;
		public event FServeManagerEventHandler OnFServeRemoved;
		#endregion
		#region FServeManager Public Methods
		/// <summary>
		/// Scans every format and keeps the last one whose TriggerStartString and Identifier both
		/// occur in the ad, so if formats 1 and 3 both match it returns 3; -1 means no format
		/// matched. Matching is case-sensitive and ignores positions, so the identifier may come
		/// before or after the trigger marker.
		/// </summary>
		private int GetFserveType(string strFserveAd) 
		{
			int iType = -1;
			int intLength = FserveTypeArray.Length;
			int intCount;
			for(intCount = 0; intCount < intLength; intCount ++) 
			{
				if(((strFserveAd.IndexOf(FserveTypeArray[intCount].TriggerStartString)) != -1) &&
					((strFserveAd.IndexOf(FserveTypeArray[intCount].Identifier)) != -1))
				{
					iType = intCount;
				}
			}
			return iType;
		}
		private void CreateFServe(string strNick, string strChannel, string strNetwork, string strFserveAd) 
		{
			FServe objFServe = GetFserveFromAd(strNick, strChannel, strNetwork, strFserveAd);
			fserves.Add(objFServe);
		}
		
		/// <summary>
		/// Determine whether or not the message contains an fserve ad.
		/// </summary>
		/// <param name="message">The channel message to check</param>
		/// <returns>Whether or not the message contains an fserve ad</returns>
		/// <remarks>This does not remove IRC color codes from the message. Do before calling.
		/// </remarks>
		public static bool IsFServeMessage(string message)
		{
			// A whole manager is built on each call only to get a populated format table; its
			// collection and events go unused.
			FServeManager fsm = new FServeManager();
			if(fsm.GetFserveType(message) != -1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Callers are expected to check IsFServeMessage first: when no format matches,
		/// GetFserveFromAd returns a blank FServe, which is then added or merged like a real ad.
		/// </summary>
		public void ProcessFServeAdMessage(string nick, string channel, string network, string message) 
		{
			// The first ad seen from a nick creates an entry. A later ad from the same nick merges
			// its counts and channel into it (UpdateFServes).
			if(!FServeExists(nick)) 
			{
				CreateFServe(nick, channel, network, message);
				
			}
			else
			{
				// UpdateFServes changes the stored entry in place and returns it, so
				// OnFServeUpdate receives the same object the collection holds.
				FServe objFServe = UpdateFServes(fserves[nick], GetFserveFromAd(nick, channel, network, message));
				if(OnFServeUpdate != null)
					OnFServeUpdate(objFServe);
			}
		}
		
		/// <summary>
		/// Determines if a nickname is already in the fserve collection. 
		/// Note that this does not check to see if the message is an fserve ad.
		/// Call the IsFServeMessage function to determine this.
		/// </summary>
		/// <param name="nick">the nickname of the fserve OP to check for</param>
		private bool FServeExists(string nick)
		{
			//is server in collection?
			FServe objFServe = fserves[nick];
			if(objFServe != null)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Merges a freshly parsed ad into the stored entry. If any new channel already appears
		/// among the old ones (case-sensitive compare), the channel list is left alone; otherwise
		/// every new channel is appended. For example, old {#a} plus new {#b} gives {#a, #b}, while
		/// new {#a} leaves {#a}. Only the current send and queue counts are copied; every other
		/// field keeps its first-ad value.
		/// </summary>
		public FServe UpdateFServes(FServe fsOldFServe, FServe fsCurrFServe) 
		{
			bool blnListedBefore = false;
			foreach(string strOldChan in fsOldFServe.Channels)
			{
				foreach(string strNewChan in fsCurrFServe.Channels)
				{
					if(strOldChan == strNewChan)
					{
						blnListedBefore = true;
						break;
					}
				}
			}
			if(!blnListedBefore)
			{
				string[] newChannels = new string[fsOldFServe.Channels.Length + fsCurrFServe.Channels.Length];
				int i;
				for(i = 0; i < fsOldFServe.Channels.Length; i++)
				{
					newChannels[i] = fsOldFServe.Channels[i];
				}
				int iStart = fsOldFServe.Channels.Length;
				for(i = 0; i < fsCurrFServe.Channels.Length; i++)
				{
					newChannels[iStart + i] = fsCurrFServe.Channels[i];
				}
				fsOldFServe.Channels = newChannels;
			}
			fsOldFServe.CurrQueues = fsCurrFServe.CurrQueues;
			fsOldFServe.CurrSends = fsCurrFServe.CurrSends;
			// The server is marked unavailable once either sends or queues are full, judged
			// against the new ad's totals: CurrSends 2 of TotalSends 2 gives false even when
			// queues are free.
			if((fsCurrFServe.CurrSends == fsCurrFServe.TotalSends) || (fsCurrFServe.CurrQueues == fsCurrFServe.TotalQueues))
			{
				fsOldFServe.IsAvailable = false;
			}
			else
			{
				fsOldFServe.IsAvailable = true;
			}
			return fsOldFServe;
		}

		#endregion
		#region Trigger Parsing Methods
		//Called only by other fserve parsing methods
		private string[] GetTriggers(string strFserveAd)
		{
			// The ad must match a format, because a -1 here would be used as an index into
			// FserveTypeArray below; GetFserveFromAd checks the type before calling this.
			int intType = GetFserveType(strFserveAd);
			int intStartPos = 0;
			int intEndPos = 0;
			int intCount;
			string strTriggerText;
			string[] strsplit;
			// Trigger text starts just after the start marker, and the end marker is searched for
			// only from there, so an earlier copy of the end marker is ignored.
			intStartPos = strFserveAd.IndexOf(FserveTypeArray[intType].TriggerStartString) + FserveTypeArray[intType].TriggerStartString.Length;
			// As with the other fields, a missing end string lets the triggers run to the end of
			// the ad.
			intEndPos = strFserveAd.IndexOf(FserveTypeArray[intType].TriggerEndString, intStartPos);
			if(intEndPos == -1)
			{
				intEndPos = strFserveAd.Length;
			}
			int intTotalLength = intEndPos - intStartPos;
			strTriggerText = strFserveAd.Substring(intStartPos, intTotalLength);
			
			// Each separator becomes a newline and the text is split on newlines, so a newline
			// already in the trigger text also splits it; with separator " & ", "!a & !b" becomes
			// ["!a", "!b"].
			if(FserveTypeArray[intType].TriggerSeparator != null)
			{
				
				string trigSep = FserveTypeArray[intType].TriggerSeparator;
				string trigger = strTriggerText.Replace(trigSep, "\n");
				strsplit = trigger.Split('\n');
			}
			else
			{
				strsplit = new string[1];
				strsplit[0] = strTriggerText;
			}
			
			for(intCount = 0; intCount < strsplit.Length; intCount ++) 
			{
				// The "/CTCP" test ignores case. The first two words are kept as they are and
				// words from the third on go through DecodeTrigger; then all words are rejoined
				// with single spaces and the trailing space is trimmed.
				if(strsplit[intCount].ToUpper().StartsWith("/CTCP")) 
				{
					string[] ctcpTemp = strsplit[intCount].Split(' ');
					if(ctcpTemp.Length > 2) 
					{
						for(int i = 2; i < ctcpTemp.Length; i++) 
						{
							ctcpTemp[i] = DecodeTrigger(ctcpTemp[i]);
						}
					}
					string rebuildCtcp = "";
					for(int i = 0; i < ctcpTemp.Length; i++)
					{
						rebuildCtcp += ctcpTemp[i] + " ";
					}
					rebuildCtcp = rebuildCtcp.Trim();
					strsplit[intCount] = rebuildCtcp;
				} 
				else 
				{
					strsplit[intCount] = DecodeTrigger (strsplit[intCount]);
				}
			}
			return strsplit;
		}

		private string DecodeTrigger(string strMessage)
		{
			return strMessage;
		}

		/// <summary>
		/// Returns "" when the format's MOTD start marker is null or absent from the ad; a missing
		/// end marker makes the MOTD run to the end of the ad.
		/// </summary>
		private string GetMOTD(string strFserveAd)
		{
			int intType = GetFserveType(strFserveAd);
			int intStartPos;
			int intEndPos;
			int intTotalLength;
			string strMessage = "";
			if(FserveTypeArray[intType].MOTDStartString == null) 
			{
				return "";
			}

			intStartPos = strFserveAd.IndexOf(FserveTypeArray[intType].MOTDStartString);
			if(intStartPos != -1)
			{
				intStartPos = intStartPos + FserveTypeArray[intType].MOTDStartString.Length;
				intEndPos = strFserveAd.IndexOf(FserveTypeArray[intType].MOTDEndString, intStartPos);
				if(intEndPos == -1)
				{
					intEndPos = strFserveAd.Length;
				}
				intTotalLength = intEndPos - intStartPos;
				strMessage = strFserveAd.Substring(intStartPos, intTotalLength);
			}
			return strMessage;
		}
		/// <summary>
		/// Cuts the note the same way GetMOTD cuts the MOTD, using the note markers.
		/// </summary>
		private string GetNote(string strFserveAd)
		{
			int intType = GetFserveType(strFserveAd);
			int intStartPos;
			int intEndPos;
			int intTotalLength;
			string strMessage = "";
			if(FserveTypeArray[intType].NoteStartString == null) 
			{
				return "";
			}

			intStartPos = strFserveAd.IndexOf(FserveTypeArray[intType].NoteStartString);
			if(intStartPos != -1)
			{
				intStartPos = intStartPos + FserveTypeArray[intType].NoteStartString.Length;
				intEndPos = strFserveAd.IndexOf(FserveTypeArray[intType].NoteEndString, intStartPos);
				if(intEndPos == -1)
				{
					intEndPos = strFserveAd.Length;
				}
				intTotalLength = intEndPos - intStartPos;
				strMessage = strFserveAd.Substring(intStartPos, intTotalLength);
			}
			return strMessage;
		}

		/// <summary>
		/// Cuts the same way as GetMOTD but has no null guard, so both send markers must be
		/// non-null strings. The returned text is raw, not parsed as a number.
		/// </summary>
		private string GetSends(string strFserveAd)
		{
			int intType = GetFserveType(strFserveAd);
			int intStartPos;
			int intEndPos;
			int intTotalLength;
			string strMessage = "";
			intStartPos = strFserveAd.IndexOf(FserveTypeArray[intType].SendStartString);
			if(intStartPos != -1)
			{
				intStartPos = intStartPos + FserveTypeArray[intType].SendStartString.Length;
				intEndPos = strFserveAd.IndexOf(FserveTypeArray[intType].SendEndString, intStartPos);
				if(intEndPos == -1)
				{
					intEndPos = strFserveAd.Length;
				}
				intTotalLength = intEndPos - intStartPos;
				strMessage = strFserveAd.Substring(intStartPos, intTotalLength);
			}
			return strMessage;
		}

		/// <summary>
		/// Same as GetSends, using the queue markers.
		/// </summary>
		private string GetQueues(string strFserveAd)
		{
			int intType = GetFserveType(strFserveAd);
			int intStartPos;
			int intEndPos;
			int intTotalLength;
			string strMessage = "";
			intStartPos = strFserveAd.IndexOf(FserveTypeArray[intType].QueueStartString);
			if(intStartPos != -1)
			{
				intStartPos = intStartPos + FserveTypeArray[intType].QueueStartString.Length;
				intEndPos = strFserveAd.IndexOf(FserveTypeArray[intType].QueueEndString, intStartPos);
				if(intEndPos == -1)
				{
					intEndPos = strFserveAd.Length;
				}
				intTotalLength = intEndPos - intStartPos;
				strMessage = strFserveAd.Substring(intStartPos, intTotalLength);
			}
			return strMessage;
		}
		#endregion
		#region Fserve Allocating
		/// <summary>
		/// Returns a default-constructed FServe when no format matches. Otherwise each field parser
		/// detects the format again on its own, and the new entry lists only the one channel the ad
		/// was seen in.
		/// </summary>
		private FServe GetFserveFromAd(string strNick, string strChannel, string strNetwork, string strFserveAd)
		{
			int intType = GetFserveType(strFserveAd);
			FServe fsTemp = new FServe();

		if(intType != -1)
		{
			string strFS = FserveTypeArray[intType].FServeName;
			//selective parse
			string[] strTriggers =  GetTriggers(strFserveAd);
			string strSends =  GetSends(strFserveAd);
			string strQueues =  GetQueues(strFserveAd);
			string strMOTD = GetMOTD(strFserveAd);
			string strNote =  GetNote(strFserveAd);
			fsTemp = new FServe(strNick, new string[] {strChannel}, strNetwork, strFS,
				strTriggers,
				strSends, 
				strQueues,
				strMOTD,
				strNote,
				intType,
				strFserveAd);
		}
			return fsTemp;
		}
		
		#endregion

		private void fserves_OnFServeAdded(FServe fserve) 
		{
			// Both totals rise on every add; a removal lowers the online count.
			this.intTotalFileServers++;
			this.intTotalFileServersOnline++;
			if(OnFServeCreate != null)
				OnFServeCreate(fserve);
		}
		public int GetTotalOnlineFServes() 
		{
			return this.intTotalFileServersOnline;
		}
		public int GetTotalFServes() 
		{
			return this.intTotalFileServers;
		}
		/// <summary>
		/// Only the online count drops; GetTotalFServes still counts removed servers.
		/// </summary>
		private void fserves_OnFServeRemoved(FServe fserve)
		{
			this.intTotalFileServersOnline--;
			if(this.OnFServeRemoved != null)
				this.OnFServeRemoved(fserve);
		}

	}
}
