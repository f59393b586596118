/*
 * Filters packets against a space-separated search string and raises OnItemFound for each match.
 * StartSearch takes the packets dbm finds for the string and checks them one by one on a
 * background thread. AnalyzePacket checks single packets, each on a thread of its own. Both paths
 * use BeginAnalyzePacket, which applies the network filter, the size bounds and the word rule. dbm
 * must be assigned before StartSearch.
 */
using System;
using System.Globalization;
using System.Threading;

using Spider.Components;

namespace Spider
{
	public class SearchManager
	{
		private bool active=false;
		public bool IsActive
		{
			get
			{
				return active;
			}
		}

		private string strCurrentSearch;
		/// <summary>
		/// Counts searches; each worker thread receives the count at its start and compares it with
		/// this one.
		/// </summary>
		private int intSearch=0;

		public DatabaseManager dbm;

		/// <summary>
		/// AND requires every search word in the title and OR requires any one; it starts as AND.
		/// </summary>
		private SEARCHTYPE stype=SEARCHTYPE.AND;

		/// <summary>
		/// -1 turns the bound off. Otherwise the bound is compared in megabytes with the packet's
		/// size text, and MaxSize works the same way.
		/// </summary>
		private int intMinSize=-1;
		public int MinSize
		{
			get
			{
				return intMinSize;
			}
			set
			{
				intMinSize=value;
			}
		}

		private int intMaxSize=-1;
		public int MaxSize
		{
			get
			{
				return intMaxSize;
			}
			set
			{
				intMaxSize=value;
			}
		}

		/// <summary>
		/// Any value other than "All Networks" must equal the packet's strNetwork exactly.
		/// </summary>
		private string strSearchNetwork="All Networks";

		public string SearchNetowrk
		{
			get
			{
				return strSearchNetwork;
			}
			set
			{
				strSearchNetwork=value;
			}
		}

		public event ItemFoundEventHandler OnItemFound;

		public delegate void ItemFoundEventHandler(PacketInfo packet);

		public SearchManager()
		{
		}

		/// <summary>
		/// The string and counter change before the thread starts. A running thread from an earlier
		/// search therefore sees a new number and quits.
		/// </summary>
		public void StartSearch(string search)
		{
			active=true;
			this.strCurrentSearch=search;
			intSearch++;
			Thread t=new Thread(new ParameterizedThreadStart(BeginSearching));
			t.Name="BeginSearhThread-*"+search+"*";
			t.IsBackground=true;
			t.Start(intSearch);
		}

		private void BeginSearching(object searchNumber)
		{
			PacketInfoCollection result=dbm.SearchPackets(strCurrentSearch);

			int intResultCount=result.Count;
			for(int k=0;k<intResultCount;k++)
			{
				// Checked before each result so StopSearch, or a search started since, ends
				// delivery of the rest.
				if(!active || (int)searchNumber!=intSearch)return;
				BeginAnalyzePacket(result[k]);
			}
		}

		public void StopSearch()
		{
			active=false;
			this.strCurrentSearch=null;
		}

		private void BeginAnalyzePacket(object packet)
		{
			PacketInfo packetToAnalyze=(PacketInfo)packet;
			// Read once, as StopSearch may clear it meanwhile.
			string strSearch=strCurrentSearch;
			if(packetToAnalyze!=null && strSearch!=null && active)
			{
				// Each word counts once if it occurs anywhere in the title, ignoring case: "foo
				// bar" against "Foo.Bar.avi" gives 2. Two spaces in a row yield an empty word,
				// which matches any title.
				string[] splitted=strSearch.Split(' ');
				string strPacketTitle=packetToAnalyze.strTitle;
				int intHavingWords=0;

				foreach(string s in splitted)
				{
					if(strPacketTitle.ToUpper().IndexOf(s.ToUpper())!=-1)
						intHavingWords++;
				}

				//check network
				if(strSearchNetwork!="All Networks" && packetToAnalyze.strNetwork!=strSearchNetwork)
					return;
				//check size
				if(intMinSize!=-1)
				{
					try
					{
						double dblTotalSize=0;
						string strRawSize="";
						// Read with its decimals: "2G" gives 2048, "3.0M" gives 3, and "512K" gives
						// 0.5. A size with no G, M or K counts as 0, and one that fails to parse
						// drops the packet.
						if(packetToAnalyze.strSize.IndexOf("G")!=-1)
						{
							strRawSize=packetToAnalyze.strSize.Replace("G","");
							dblTotalSize=double.Parse(strRawSize, CultureInfo.InvariantCulture)*1024;

						}
						else if(packetToAnalyze.strSize.IndexOf("M")!=-1)
						{
							strRawSize=packetToAnalyze.strSize.Replace("M","");
							dblTotalSize=double.Parse(strRawSize, CultureInfo.InvariantCulture);
						}
						else if(packetToAnalyze.strSize.IndexOf("K")!=-1)
						{
							strRawSize=packetToAnalyze.strSize.Replace("K","");
							dblTotalSize=double.Parse(strRawSize, CultureInfo.InvariantCulture)/1024;
						}

						if(dblTotalSize<intMinSize)return;
					}
					catch{return;}
				}

				//check size
				if(intMaxSize!=-1)
				{
					try
					{
						double dblTotalSize=0;
						string strRawSize="";
						if(packetToAnalyze.strSize.IndexOf("G")!=-1)
						{
							strRawSize=packetToAnalyze.strSize.Replace("G","");
							dblTotalSize=double.Parse(strRawSize, CultureInfo.InvariantCulture)*1024;

						}
						else if(packetToAnalyze.strSize.IndexOf("M")!=-1)
						{
							strRawSize=packetToAnalyze.strSize.Replace("M","");
							dblTotalSize=double.Parse(strRawSize, CultureInfo.InvariantCulture);
						}
						else if(packetToAnalyze.strSize.IndexOf("K")!=-1)
						{
							strRawSize=packetToAnalyze.strSize.Replace("K","");
							dblTotalSize=double.Parse(strRawSize, CultureInfo.InvariantCulture)/1024;
						}

						// With MaxSize 1000, "1.5G" gives 1536 and the packet is dropped.
						if(dblTotalSize>intMaxSize)return;
					}
					catch{return;}
				}

				// For "foo bar", a title containing only "foo" scores 1. It is reported under OR
				// and dropped under AND, which needs all 2.
				if(stype==SEARCHTYPE.OR)
				{
					if(intHavingWords>=1)
					{if(OnItemFound!=null)OnItemFound(packetToAnalyze);return;}
				}
					

				else if(intHavingWords==splitted.Length)
				{if(OnItemFound!=null)OnItemFound(packetToAnalyze);}
			}
		}

		/// <summary>
		/// Does nothing without a current search. Because each packet gets its own thread,
		/// OnItemFound can be raised on several threads at once.
		/// </summary>
		public void AnalyzePacket(PacketInfo packet)
		{
			if(strCurrentSearch!=null)
			{
				Thread t=new Thread(new ParameterizedThreadStart(BeginAnalyzePacket));
				t.Name="BeginToAnalyzeThread-*"+strCurrentSearch+"*";

				t.IsBackground=true;
				t.Start(packet);
			}
		}

		public enum SEARCHTYPE
		{
			AND,
			OR
		}
	}
}
