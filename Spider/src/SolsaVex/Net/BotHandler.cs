/*
 * Parses the text lines an XDCC bot sends about itself and stores what it learns: slot counts,
 * served pack count, record, advert and a de-duplicated list of Packs. AnalyzeMessage is fed one
 * line at a time. It sorts each line into a summary, a pack record, an ignored "**" or "TOTAL
 * OFFERED" line, or an advert, and fills the matching fields. Three private flags remember across
 * calls which kinds of line have been seen. OnComplete is raised once a summary, an advert and as
 * many unique packs as the summary announced have arrived, or a zero-pack summary and an advert.
 */
namespace SolsaVex.Net
{
	using System;
	using System.Collections;
	using System.Text.RegularExpressions;
	
	public class BotHandler
	{

		public event BotEventHandler OnCreate;		

		public event BotEventHandler OnUpdate;		

		public event BotEventHandler OnComplete;		
		
		string strBotNick;
		string strBotHost;
		string strBotUserName;
		string strBotHeader;
		string strTotalSlots;
		string strFreeSlots;
		string strTotalTransferred;
		string strBotAdvertisement;
		string strBotTrigger;
		string strBotBandWidth;
		string strTotalOffered;
		string strBotChannel;
		string strBotRecord;
		string strBotNetwork;
		/// <summary>
		/// Empty until a summary line sets it; while it is empty, both the all-packs check and the
		/// zero-pack completion are skipped.
		/// </summary>
		string strBotServedPacks = "";

		bool boBotIsOnline;
		bool boBotIsComplete;
		/// <summary>
		/// The free-slot value that each new one is compared against; empty means there is no
		/// baseline yet, so the first summary only records one and raises no OnUpdate.
		/// </summary>
		public string strPrevFreeSlots = "";
		/// <summary>
		/// Holds the free-slot value from before the most recent change, and is set just before
		/// OnUpdate is raised.
		/// </summary>
		public string strPrev = "";
		/// <summary>
		/// These three flags only ever go from false to true; together they decide when OnComplete
		/// is raised.
		/// </summary>
		bool boSummarySeen = false;
		bool boAllPacksRead = false;
		bool boAdvertSeen = false;
		ArrayList arrPackList = new ArrayList();
		bool botUsesMSG;
		bool botUsesCTCP;

		public bool UsesMSG
		{
			set{ botUsesMSG = value; }
			get{ return botUsesMSG; }
		}

		public bool UsesCTCP
		{
			set{ botUsesCTCP = value; }
			get{ return botUsesCTCP; }
		}

		public string ServedPacks
		{
			set{ strBotServedPacks = value; }
			get{ return strBotServedPacks; }
		}

		public string Network
		{
			set {strBotNetwork = value;}
			get {return strBotNetwork;}
		}

		public string TotalSlots	
		{
			set {strTotalSlots = value;}
			get {return strTotalSlots;}
		}


		public string FreeSlots
		{
			
			set {strFreeSlots  = value;}
			get {return strFreeSlots;}

		}

		public string TotalTransferred
		{
			set{strTotalTransferred = value;}
			get{return strTotalTransferred;}
		}

		public  string BotAdvertisement
		{
			set{strBotAdvertisement = value;}
			get{return strBotAdvertisement;}
		}

		public string BotRecord
		{
			set {strBotRecord = value;}
			get {return strBotRecord;}
		}

		
		public string Trigger
		{
			set {strBotTrigger = value;}
			get {return strBotTrigger;}
		}

		public string BandWidth
		{
			set {strBotBandWidth = value;}
			get {return strBotBandWidth;}
		}

		public string TotalOffered
		{
			set {strTotalOffered = value;}
			get {return strTotalOffered;}
		}

		public string Channel
		{
			set {strBotChannel = value;}
			get {return strBotChannel;}
		}

		public bool IsOnline
		{
			set	 {boBotIsOnline = value; }
			get {return boBotIsOnline;}
		}
		
		public bool BotIsComplete
		{
			set	 {boBotIsComplete = value; }
			get {return boBotIsComplete;}
		}
		

		public string BotNick
		{
			set	 {strBotNick = value; }
			get {return strBotNick;}
		}

		public string BotHost
		{
			set {strBotHost = value;}
			get {return strBotHost;}
		}

		public string BotUserName
		{
			set{ strBotUserName = value;}
			get{ return strBotUserName;}
		}

		public string BotHeader
		{
			set {strBotHeader = value;}
			get {return strBotHeader;}
		}

		public ArrayList PackList
		{
			set {arrPackList = value;}
			get {return arrPackList;}
		}
		
		public BotHandler(string nick,string username,string host,string network)
		{	

			strBotNetwork = network;
			strBotNick = nick;
			strBotUserName = username;
			strBotHost = host;
			boBotIsOnline = true;
			
			if(OnCreate!=null)
			{
				OnCreate(this,new BotEventArgs(this));
			}
		}
		
		/// <summary>
		/// Keeps the first pack seen for each PackNumber; a later pack with the same number is
		/// dropped, not merged, so its downloads or size are never updated. The scan is linear over
		/// the whole list.
		/// </summary>
		public void AddPack(Packs pack)
		{
			bool found = false;

			foreach (Packs tp in arrPackList)
			{
				if(tp.PackNumber == pack.PackNumber)
				{
					found = true;
				}

			}

			if(found==false)
			{
				arrPackList.Add(pack);
			}
		}

		/// <summary>
		/// Only the first matching branch applies. The "PACK" test ignores case and looks anywhere
		/// in the line, so a pack record whose text contains "pack" is read as a summary. A line
		/// that matches nothing becomes the advert with its last character removed, so an empty
		/// line throws there.
		/// </summary>
		public void AnalyzeMessage(string Message)
		{

			// check if the message is the pack summary
			if(Message.ToUpper().IndexOf("PACK",0,Message.Length)!=-1)
			{
				// Looks for text like "3 of 10"; splitting it on spaces gives ["3","of","10"], so
				// FreeSlots becomes "3" and TotalSlots "10".
				System.Text.RegularExpressions.Match m2 = System.Text.RegularExpressions.Regex.Match(Message,"(\\d+ of \\d+)");

				
				if(m2.Success)
				{



					string strPat = ""+m2;
					string[] strSplit = strPat.Split(' ');

					strFreeSlots = strSplit[0].Trim();

					if(strPrevFreeSlots=="")
					{
						strPrevFreeSlots = strFreeSlots;
					}


					if(strPrevFreeSlots != strFreeSlots)
					{


						System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(strPrevFreeSlots,"(\\d+)");	
						if(m.Success)
						{
							
							// OnUpdate handlers see the old value in both strPrev and
							// strPrevFreeSlots; e.g. prev "3", now "2": strPrev becomes "3",
							// handlers run, then strPrevFreeSlots becomes "2".
							strPrev = strPrevFreeSlots;

							if(OnUpdate!=null)
							{
								OnUpdate(this,new BotEventArgs(this));

							}
							strPrevFreeSlots = strFreeSlots;
						}

					}


					strTotalSlots = strSplit[2];
				}

				// Get gets the Number of packs
				m2 = System.Text.RegularExpressions.Regex.Match(Message,"(\\d+)");
				
				// ServedPacks takes the first run of digits anywhere in the summary line, e.g.
				// "12" from "** 12 packs ** 3 of 10 slots open".
				if(m2.Success)
				{			
					strBotServedPacks =""+m2;
				}


				// Get the record, if there is one
				int recordStart = Message.IndexOf("Record:",0,Message.Length) + 8;
								
				
			
				// IndexOf returns -1 when "Record:" is absent, which makes recordStart 7, so
				// subtracting 8 again tests for not found. The +8 skips "Record:" and the one
				// character after it.
				if( recordStart - 8 != -1)
				{
					int len = Message.Length - recordStart;
					// Takes the rest of the line minus its last character, e.g. "Record: 50kB/s."
					// gives "50kB/s".
					strBotRecord = Message.Substring(recordStart,len-1);
				}
				else
				{
					strBotRecord = "";
				}
				boSummarySeen = true;

			}
				// Check For Packs, only lines that really hold a pack record
			else if (Message.Trim().StartsWith("#") && System.Text.RegularExpressions.Regex.Match(Message,"#\\d+").Success)
			{
				// Fields whose pattern is not found stay empty strings in the Packs object.
				string PackNumber = "";
				string PackDownloads = "";
				string PackSize = "";
				string PackTitle = "";

				// get the pack number
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(Message,"#\\d+");
				if(m.Success)
				{
					// The number keeps its "#", e.g. "#5"; AddPack compares these strings, so "#5"
					// and "#05" count as different packs.
					PackNumber = ""+m;
				}

				// Get the Total Downloads 
				m  = System.Text.RegularExpressions.Regex.Match(Message,"\\d+x");
				if(m.Success)
				{
					// Downloads keep the trailing "x", e.g. "12x".
					PackDownloads = ""+m;
				}

				// get the pack size =D
				m = System.Text.RegularExpressions.Regex.Match(Message,"(\\d+\\.?\\d+M|\\d+M|\\d+\\.?\\d+Mb|\\d+Mb|\\d+\\.?\\d+MB|\\d+MB)");

				if(m.Success)
				{
					// Megabyte forms are tried first, then kilobyte forms, then the bracketed text
					// below.
					PackSize = ""+m;
				}
					// This part got added for the GR Bots, lol =D
				else
				{

					m = System.Text.RegularExpressions.Regex.Match(Message,"(\\d+\\.?\\d+K|\\d+K)");

					if(m.Success)
					{
						PackSize = ""+m;
					}
					else
					{
						// With no "]" the difference is negative and the size stays empty; with no
						// "[" start is 0, so the size runs from the line's start up to "]".
						int start =  Message.IndexOf("[",0,Message.Length) + 1;
					    int end = Message.IndexOf("]",0,Message.Length);
						int diff = end - start;

						if(diff > 0)
						{
						     PackSize = Message.Substring(start,diff);
						}
					}
				}

				if(Message.IndexOf("]")!=-1)
				{
					// The title starts two characters after the first "]", stops before the last
					// character and is trimmed, e.g. "#1 5x [700M] Some.File " gives "Some.File".
					int start =  Message.IndexOf("]")+2;
					int end = Message.Length-1;

					PackTitle = Message.Substring(start,end-start).Trim();
				}
			


			
				AddPack(new Packs(PackNumber,PackDownloads,PackSize,PackTitle));
			
				if(strBotServedPacks !="")
				{
					// boAllPacksRead is set once the unique pack count equals the summary's count. This
					// throws if ServedPacks is not a number.
					if(arrPackList.Count == int.Parse(strBotServedPacks))
					{
						boAllPacksRead = true;
					}

				}
			}
				// end of the check for the packs
			else if(Message.ToUpper().StartsWith("** BANDWIDTH"))
			{
			}
			else if(Message.ToUpper().StartsWith("** TO REQUEST"))
			{
			}
			else if(Message.ToUpper().StartsWith("** BROUGHT"))
			{
				// Unlike the fallback advert, this keeps the whole line.
				strBotAdvertisement = Message;
				boAdvertSeen = true;

			}
			else if(Message.ToUpper().StartsWith("TOTAL OFFERED"))
			{
			}
			else
			{
				// Set the advert
				strBotAdvertisement = Message.Remove(Message.Length-1,1);
				boAdvertSeen = true;
			}

			// Invoke Complete Handler

			if(boSummarySeen && boAllPacksRead && boAdvertSeen)
			{
				// Nothing resets the flags, so once all three are set, every later call raises
				// OnComplete again.
				if(OnComplete!=null)
					OnComplete(this,new BotEventArgs(this));
			} 
			else if(strBotServedPacks!="" && boSummarySeen && boAdvertSeen) 
			{ // This bot has no packages to offer, all we need is boSummarySeen + boAdvertSeen
				// A bot that serves 0 packs never sets boAllPacksRead, so summary plus advert is enough
				// for it to complete.
				if(int.Parse(strBotServedPacks) == 0)
				{
					if(OnComplete!=null)
						OnComplete(this,new BotEventArgs(this));
				}
			}
		}
	}
}
