/*
 * Decides whether a pack passes the user's filter settings and keeps those settings in a SOAP
 * file. Filter holds the settings; the FilterManager constructor loads it, or creates defaults and
 * writes them out. AnalizePacket runs the size, busy-server, title, network and downloaded checks
 * in that order and stops at the first rejection; the downloaded check asks DatabaseManager.
 * Refilter walks every pack of every bot on a background thread and raises OnPacketRefiltered for
 * each pack that passes, or for every pack while the filter is inactive.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;

using System.Threading;
using XDCCHandler;

namespace Spider
{
	/// <summary>
	/// SoapFormatter stores the private fields by name, so renaming or removing a field changes
	/// what a saved filter file can be read back into.
	/// </summary>
	[Serializable()]
	public class Filter
		{
		private string[] strFilterWords;		
		private string[] strFilterNetworks;
		/// <summary>
		/// Both bounds are in MB as computed by CheckSize; -1 means no bound on that side.
		/// </summary>
		private int intMinSize;
		private int intMaxSize;
		private bool bInactivePacketServer;
		/// <summary>
		/// When true, packs whose owner reports exactly zero free slots are rejected.
		/// </summary>
		private bool bBusyPacketServer;
		/// <summary>
		/// When true, titles already present in the Downloads table are rejected.
		/// </summary>
		private bool bDownloadedAlready;
		private bool bNetworkConnected;
		/// <summary>
		/// When false, Refilter passes every pack without running any check; AnalizePacket itself
		/// does not look at this flag.
		/// </summary>
		private bool bActive;
		

		public string[] FilterWords
			{
			get { return this.strFilterWords; }
			set { this.strFilterWords = value; }
			}

		public string[] FilterNetworks
			{
			get { return this.strFilterNetworks; }
			set { this.strFilterNetworks = value; }
			}

		public bool IsActive
			{
			get { return this.bActive; }
			set { this.bActive = value; }
			}

		public int MinSize
			{
			get { return this.intMinSize; }
			set { this.intMinSize = value; }
			}

		public int MaxSize
			{
			get { return this.intMaxSize; }
			set { this.intMaxSize = value; }
			}

		public bool InactivePacketServer
			{
			get { return this.bInactivePacketServer; }
			set { this.bInactivePacketServer = value; }
			}

		public bool BusyPacketServer
			{
			get { return this.bBusyPacketServer; }
			set { this.bBusyPacketServer = value; }
			}

		public bool DownloadedAlready
			{
			get { return this.bDownloadedAlready; }
			set { this.bDownloadedAlready = value; }
			}

		public bool NetworkConnected
			{
			get { return this.bNetworkConnected; }
			set { this.bNetworkConnected = value; }
			}

		/// <summary>
		/// Defaults accept every pack: no words, no networks, no size bounds, and filtering
		/// switched on.
		/// </summary>
		public Filter()
			{
			this.strFilterWords = new string[0];
			this.strFilterNetworks = new string[0];
			this.intMinSize = -1;
			this.intMaxSize = -1;
			this.bInactivePacketServer = false;
			this.bBusyPacketServer = false;
			this.bDownloadedAlready = false;
			this.bNetworkConnected = false;
			this.bActive = true;
			}		
		}

	public class FilterManager
		{
		/// <summary>
		/// Raised on the background refilter thread, not on the thread that called Refilter.
		/// </summary>
		public event FilterPacketEventHandler OnPacketRefiltered;

		private string strFilterLocation = @"Data\Filter.xml";
		private XDCCBotCollection xdccbots;
		private Filter filter;
		private DatabaseManager dbm;

		public Filter Filter
			{ get { return filter; } }

		public FilterManager(XDCCBotCollection bots, DatabaseManager database)
			{ 
			// OpenFilter runs before the bots and database are stored; it only needs the file and
			// the filter field.
			OpenFilter(); 
			xdccbots = bots;			
			dbm = database;
			}

		/// <summary>
		/// Cheap string checks come first, and the database lookup runs last, only for packs that
		/// passed everything else.
		/// </summary>
		public bool AnalizePacket(Pack pack)
			{
			bool ret = CheckSize(pack.PackSize);
			if(!ret)	return false;
			ret = CheckBusyServers(pack.Owner.FreeSlots);
			if(!ret)	return false;
			ret = CheckPacketTitle(pack.PackTitle);
			if(!ret)	return false;
			ret = CheckPacketNetwork(pack.Owner.Network);
			if(!ret)	return false;
			ret = CheckPacketDownloaded(pack.PackTitle);
			if(!ret)	return false;
			return true;
			}

		private bool CheckPacketDownloaded(string title)
			{			
			if(this.Filter.DownloadedAlready)
				{
				if(dbm.IsPacketDownloadedAlready(title))
					return false;
				else
					return true;
				}
			return true;
			}

		private bool CheckPacketTitle(string title)
			{
			// Matching is a case-insensitive substring test: a word starting with "-" must be
			// absent and any other word must be present. With words {"divx", "-cam"},
			// "Movie.DivX.CAM" is rejected and "Movie.DivX" passes; an empty word list passes
			// every title.
			foreach(string s in filter.FilterWords)
				{
				if(s.StartsWith("-"))
					{
					string ss = s.Remove(0, 1);
					if(title.ToUpper().IndexOf(ss.ToUpper()) == -1)
						continue;
					else
						return false;
					}
				else
					{
					if(title.ToUpper().IndexOf(s.ToUpper()) == -1)
						return false;
					}
				}
			return true;
			}

		private bool CheckPacketNetwork(string network)
			{
			bool ret = false;
			// The comparison is exact and case-sensitive; an empty network list accepts any
			// network.
			foreach(string s in filter.FilterNetworks)
				{
				if(s == network)
					ret = true;
				}
				
			if(filter.FilterNetworks.Length == 0)
				return true;
			else
				return ret;
			}		

		private bool CheckBusyServers(string freeslots)
			{
			// Text that does not parse leaves -1, so only a reported "0" can cause a rejection.
			int free = -1;		
			try { free = int.Parse(freeslots); }
			catch{ }
			
			if(free == 0 && filter.BusyPacketServer)
				return false;			
			else
				return true;
			}

		private bool CheckSize(string strSize)
			{
			string strOriginalSize = strSize;
			// No parsing happens unless a bound is set. A size that fails to parse is rejected,
			// and a size with no upper-case G, M or K counts as 0, which fails any minimum above 0
			// and passes any maximum.
			if(filter.MinSize != -1)
				{
				try 
					{ 
					double tempsize = 0;
					// Sizes are converted to MB with their decimals: "2G" gives 2048, "1.4G"
					// gives 1433.6, "700M" gives 700, and "512K" gives 0.5. A string with no
					// unit letter stays 0.
					if(strSize.IndexOf("G") != -1)
						{
						strSize = strSize.Replace("G", "");
						tempsize = double.Parse(strSize, CultureInfo.InvariantCulture)*1024;
						}
					else if(strSize.IndexOf("M") != -1)
						{
						strSize = strSize.Replace("M", "");
						tempsize = double.Parse(strSize, CultureInfo.InvariantCulture);
						}
					else if(strSize.IndexOf("K") != -1)
						{
						strSize = strSize.Replace("K", "");
						tempsize = double.Parse(strSize, CultureInfo.InvariantCulture)/1024;
						}
					if(tempsize < filter.MinSize)
						return false;
					}
				catch{ return false; }
				}

			if(filter.MaxSize != -1)
				{				
				try 
					{ 
					// The minimum check removed the unit letter from strSize, so the original text
					// is restored before parsing it again.
					strSize = strOriginalSize;
					double tempsize = 0;
					if(strSize.IndexOf("G") != -1)
						{
						strSize = strSize.Replace("G", "");
						tempsize = double.Parse(strSize, CultureInfo.InvariantCulture)*1024;
						}
					else if(strSize.IndexOf("M") != -1)
						{
						strSize = strSize.Replace("M", "");
						tempsize = double.Parse(strSize, CultureInfo.InvariantCulture);
						}
					else if(strSize.IndexOf("K") != -1)
						{
						strSize = strSize.Replace("K", "");
						tempsize = double.Parse(strSize, CultureInfo.InvariantCulture)/1024;
						}
					if(tempsize > filter.MaxSize)
						return false;
					}
				catch{ return false; }
				}
			return true;
			}		

		private void OpenFilter()
			{
			// A missing or unreadable file is replaced by defaults that are written straight back,
			// overwriting the unreadable file; whether that save succeeds is ignored here.
			if(File.Exists(strFilterLocation))
				{			
				FileStream file = null;
				try	
					{
					file = File.OpenRead(strFilterLocation);
					SoapFormatter sformatter = new SoapFormatter();
					filter = (Filter) sformatter.Deserialize(file);	
					file.Close();	
					}
				catch{ if(file != null) file.Close(); filter = new Filter(); SaveFilter(); } 
				}
			else		
				{ filter = new Filter(); SaveFilter(); }
			}

		/// <summary>
		/// False when the file could not be written; the filter then holds for this session only.
		/// </summary>
		public bool SaveFilter()
			{
			FileStream file = null;
			try	
				{
				// File.Create empties an existing file before the new filter is written.
				file = File.Create(strFilterLocation);
				SoapFormatter sformatter = new SoapFormatter();

				sformatter.Serialize(file, filter);					
				file.Close();
				}
			catch{ if(file != null) file.Close(); return false; }		
			return true;
			}		
		
		public void Refilter()
			{
			// A background thread does not keep the process alive on exit, and each call starts a
			// thread of its own.
			Thread thrd = new Thread(new ThreadStart(RefilterPackets));
			thrd.Name = "Refilter Thread";
			thrd.IsBackground = true;
			thrd.Start();
			}

		private void RefilterPackets()
			{			
			
			int botCount = xdccbots.Count;
			for(int i = 0; i < botCount; i++)
				{
				XDCCBot xbot = xdccbots[i];
				int packCount = xbot.Packs.Count;
				for(int j = 0; j < packCount; j++)
					{
					Pack p = xbot.Packs[j];
					bool accepted = false;
					if(this.Filter.IsActive && this.AnalizePacket(p))
						accepted = true;
					// Reduces to "accepted or filter inactive", since accepted can only be true
					// while the filter is active.
					if((this.Filter.IsActive && accepted) || this.Filter.IsActive == false)
						{					
						if(OnPacketRefiltered != null)
							OnPacketRefiltered(p);
						// Pauses 30 ms after each raised event, so 1000 passing packs take at
						// least 30 seconds.
						Thread.Sleep(30);
						}
					}
				}
			
			}
		}
}
