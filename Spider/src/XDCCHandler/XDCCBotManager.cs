using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace XDCCHandler
{
	/// <summary>
	/// This class handles all xdccbots and packets.
	/// </summary>
	public class XDCCBotManager
	{
		#region Event args
		public class XDCCBotEventArgs : EventArgs
		{
			XDCCBot bhBot;

			public XDCCBot Bot
			{
				get{return bhBot;}
			}

			public XDCCBotEventArgs(XDCCBot bot)
			{
				bhBot = bot;
			}
		}

		public class XDCCBotJoinEventArgs : EventArgs
		{
			string sNick;
			string sNetwork;
			string sChannel;

			public string Nick
			{
				get { return sNick; }
			}
			
			public string Channel
			{
				get { return sChannel; }
			}
			
			public string Network
			{
				get { return sNetwork; }
			}

			public XDCCBotJoinEventArgs(string nick, string channel, string network)
			{
				sNick=nick;
				sNetwork=network;
				sChannel=channel;
			}
		}

		public class XDCCBotQuitEventArgs : EventArgs
		{
			string sNick;
			string sNetwork;
			string sChannel;

			public string Nick
			{
				get { return sNick; }
			}
			
			public string Channel
			{
				get { return sChannel; }
			}
			
			public string Network
			{
				get { return sNetwork; }
			}

			public XDCCBotQuitEventArgs(string nick, string channel, string network)
			{
				sNick=nick;
				sNetwork=network;
				sChannel=channel;
			}
		}
		#endregion Event args

		#region Winforms events and variables
		private XDCCBotCollection xdccbots;
		
		public XDCCBotCollection XDCCBots
		{
			get{return xdccbots;}
		}

		private ContainerControl owner;

		public event XDCCBot.XDCCBotEventHandler OnXDCCBotPackAdded;
		public event XDCCBot.XDCCBotHandler OnXDCCBotCreated;
		public event XDCCBot.XDCCBotHandler OnXDCCBotSlotStatusChanged;
		public event XDCCBot.XDCCBotHandler OnXDCCBotOnlineStatusChanged;
		public event XDCCBot.XDCCBotHandler OnXDCCBotNickChanged;

		private int intCurrentPackets=0;
		private int intTotalPackets=0;
		private int intCurrentPacketServers=0;
		private int intTotalPacketServers=0;
		private double dTotalSize=0;
		#endregion

		public XDCCBotManager(ContainerControl container)
		{
			owner = container;
			xdccbots = new XDCCBotCollection();
			xdccbots.OnXDCCBotAdded+=new XDCCHandler.XDCCBotEventHandler(xdccbots_OnXDCCBotAdded);
			xdccbots.OnXDCCBotRemoved+=new XDCCHandler.XDCCBotEventHandler(xdccbots_OnXDCCBotRemoved);
		}
		
		public static bool IsXDCCBotMessage(string message)
		{
			//** :::::   #89 [2x]  [     669.0M] Reaper_128_-_Reaper_a.k.a._D-Blo.mp3
			if (message.StartsWith("** "))
				return true;
			//++ [XDCC] (2) Sends[0 /5].Used.[167K/s].Queues[1 /5].Idle.[0].Max.Cps.[5120K].
			if (message.StartsWith("++"))
				return true;
			//#001 3x [698.1M] Dissonance_(iTunes)_[Bobby_Ebb_&_Lev_Berman%2FInsomniacs_Orch.mp3
			if (message.StartsWith("#"))
				return true;
			//[#channel]-[3G/11G]-[12:48]-[Sorry+for+filling+your+XDCC+queue] [S:363/5]
			if (message.StartsWith("[#"))
				return true;
			//TOTAL Offered: 66060.8MB  Transfer Statistics:
			if (message.ToUpper().StartsWith("TOTAL OFFERED"))
				return true;
			//[XDCC ACTIVE] Record Speed 12555K/s, Min. Speed 2120K/s, [12559K/s]
			if (message.ToUpper().StartsWith("[XDCC ACTIVE]"))
				return true;
			//XDCC SERVER ACTIVE - Current speed:   2.6M/sec, Record Speed:   2.6M/sec, Total Sent:   2.6M,
			if (message.ToUpper().StartsWith("XDCC SERVER ACTIVE"))
				return true;
			//CURRENT BW: 1.6M/s
			if (message.ToUpper().StartsWith(" CURRENT BW:"))
				return true;
			if (message.ToUpper().StartsWith("SERVED:"))
				return true;
			if (message.ToUpper().StartsWith("MOTD:"))
				return true;
			if (message.ToUpper().StartsWith("TYPE:"))
				return true;
			return false;
		}

		public void ProcessXDCCAdMessage(string nick, string network, string message)
		{
			// These two checks run before the else-if chain and do not stop it, so a "++ XDCC"
			// line is handled here with creation and then again by the "++" branch below.
			if (message.ToUpper().StartsWith("++ XDCC"))
				ProcessMessage(nick, network, message, 1, true);
			if (message.ToUpper().StartsWith("XDCC SERVER ACTIVE"))
				ProcessMessage(nick, network, message, 3, true);

			// Only "** " lines create a bot on their own; every other ad type is dropped until a
			// bot for this nick and network exists.
			if (message.StartsWith("** "))
			{
				//pack advertisement, create bot here, because there are some bots
				//that advertisement this way,and not with ++ XDCC message.
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 0, false);
				else
					ProcessMessage(nick, network, message, 0, true);
			}
			else if (message.StartsWith("++"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 1, false);
				//only process this message if there is already created a bot;
			}
			else if (message.StartsWith("#"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 0, false);
				//only process this message if there is already created a bot;
			}
			else if (message.StartsWith("[#"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 2, false);
				//only process this message if there is already created a bot;
			}
			else if (message.ToUpper().StartsWith("TOTAL OFFERED"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 0, false);
				//only process this message if there is already created a bot;
			}
			else if (message.ToUpper().StartsWith("[XDCC ACTIVE]"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 2, true);
				//only process this message if there is already created a bot;
			}
			else if (message.ToUpper().StartsWith(" CURRENT BW:"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 3, false);
			}
			else if (message.ToUpper().StartsWith("SERVED:"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 3, false);
			}
			else if (message.ToUpper().StartsWith("MOTD:"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 3, false);
			}
			else if (message.ToUpper().StartsWith("TYPE:"))
			{
				if (XDCCBotExists(nick, network))
					ProcessMessage(nick, network, message, 3, false);
			}
		}

		/// <summary>
		/// A bot counts as existing only if the nick is known and it was recorded on the same
		/// network; the same nick on another network returns false.
		/// </summary>
		private bool XDCCBotExists(string nick, string network)
		{
			foreach (XDCCBot bot in xdccbots)
			{
				if (bot.Nick == nick && bot.Network == network)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The total size is not reset here, so it keeps growing across clears.
		/// </summary>
		public void ClearXDCCBots()
		{
			intTotalPacketServers = 0;
			intCurrentPacketServers = 0;
			intTotalPackets = 0;
			intCurrentPackets = 0;
			xdccbots.Clear();
		}

		private void CreateXDCCBot(string nick, string network)
		{
			XDCCBot xdccbot;
			xdccbot = new XDCCBot(nick, network);
			xdccbots.Add(xdccbot);
			intCurrentPacketServers++;
			intTotalPacketServers++;
			
			if (OnXDCCBotCreated != null)
				OnXDCCBotCreated(xdccbot);
		}
		//0 = messages from ads
		//1 = server messages
		//2 = active client messages
		//3 = server additional info
		private void ProcessMessage(string nick, string network, string message, int type, bool create)
		{
			// A bot already known on this network is not created again.
			if (create && !XDCCBotExists(nick, network))
				CreateXDCCBot(nick, network);
			
			XDCCBot xdccbot = null;
			// Lookup is by nick and network, as in XDCCBotExists.
			foreach (XDCCBot bot in xdccbots)
			{
				if (bot.Nick == nick && bot.Network == network)
					xdccbot = bot;
			}
			if (xdccbot == null)
				return;
			// Type 0 tries the two pack layouts in order and returns on the first match; only a
			// line matching neither reaches the queue and speed summary parsing below.
			if (type == 0)
			{
				//pack advertisement
				Match mpm;
				// The pack number must follow a '#', the download count ends at the first 'x' (it
				// may stand in brackets, "[2x]"), the bracketed text goes to the third field and the
				// rest of the line to the fourth; Pack takes them as size and title.
				string regpack = @"#(\d+)\s+\[?(.+?)x\]?\s+?\[(.+?)\]\s+(.+)";
				mpm = Regex.Match(message, regpack);
				if (mpm.Success)
				{
					string packnum;
					string packgets;
					string packsize;
					string packtitle;

					packnum = mpm.Groups[1].Value;
					packgets = mpm.Groups[2].Value;
					packsize = mpm.Groups[3].Value.Trim();
					packtitle = mpm.Groups[4].Value;
					
					Pack pkt = new Pack(packnum, packgets, packsize, packtitle, xdccbot);
					if (!xdccbot.PackExists(pkt))
						xdccbot.Packs.Add(pkt);
					return;
				}
				else
				{
					// Second layout, tried only when the bracketed one fails: number, then a name
					// token, then text up to a dash, with the last digits after the dash taken as
					// the download count.
					regpack = @"#(\d+)\s+?(.+?)\s+?(.+)\s+?-.+?(\d+)";
					mpm = Regex.Match(message, regpack);
					if (mpm.Success)
					{
						string packnum;
						string packgets;
						string packsize;
						string packtitle;

						packnum = mpm.Groups[1].Value;
						packsize = mpm.Groups[2].Value;
						packtitle = mpm.Groups[3].Value.Trim();
						packgets = mpm.Groups[4].Value;
						
						Pack pkt = new Pack(packnum, packgets, packsize, packtitle, xdccbot);
						if (!xdccbot.PackExists(pkt))
							xdccbot.Packs.Add(pkt);
						return;
					}
				}
				
				//try to get more info
				//broadcast message
				//formats (the pattern reads iroffer's "** packs **  free of total" shape, the first):
				//** 121 packs **  0 of 4 slots open, Queue: 3/10, Min: 5.0KB/s, Max: 20.0KB/s, Record: 20.0KB/s
				//**  46  of 60 sends queued. **  - Min: 30.0k/s, Max: 60.0G/s Max, Record: 60.0G/s Record.
				//** 25 of 100 sends queued ** - Min: 44.9k/s, Max: 480.2K/s, Record: 480.2K/s.
				//BW 25/100  FX 25/100
				
				regpack = @"\*\*\s(\d+)\s.+?\*\*\s+.(\d+)\sof\s(\d+).+";
				// Served (the pack count), free and total counts may have any number of digits.
				mpm = Regex.Match(message, regpack);
				if (mpm.Success)
				{
					string packserved = "";
					string packfreeslots = "";
					string packtotalslots = "";
					string minspeed = "";
					string maxspeed = "";
					string recordspeed = "";
					
					packserved = mpm.Groups[1].Value;
					packfreeslots = mpm.Groups[2].Value;
					packtotalslots = mpm.Groups[3].Value;

					// Each speed is searched separately so a missing field leaves the others
					// intact; a missing Min or Max is stored as "n/a".
					regpack = @".+?Min:\s(\d+\.?\d*\w+/s)";
					mpm = Regex.Match(message, regpack);
					if (mpm.Success)
					{
						if (mpm.Groups.Count > 1)
							minspeed = mpm.Groups[1].Value;
					}
					else
						minspeed = "n/a";

					regpack = @".+?Max:\s(\d+\.?\d*\w+/s)";
					mpm = Regex.Match(message, regpack);
					if (mpm.Success)
					{
						if (mpm.Groups.Count > 1)
						maxspeed = mpm.Groups[1].Value;
					}
					else
						maxspeed = "n/a";

					// The record speed is captured but not written to the bot.
					regpack = @".+?Record:\s(\d+\.?\d*\w+/s)";
					mpm = Regex.Match(message, regpack);
					if (mpm.Success)
					{
						if (mpm.Groups.Count > 1)
						recordspeed = mpm.Groups[1].Value;
					}

					xdccbot.MinSpeed = minspeed;
					xdccbot.MaxSpeed = maxspeed;
					xdccbot.FreeSlots = packfreeslots;
					xdccbot.TotalSlots = packtotalslots;
					xdccbot.ServedPacks = packserved;
				}
			}
			else if (type == 1)
			{
				//formats:
				//++ [XDCC] (303) Sends[0 /5].Used.[154K/s].Queues[0 /5].Idle.[100].Max.Cps.[256K].
				//++ [#1] (3x|162.5M) - Some_Artist_-_02_-_Some_Track.mp3
				//++ Snagged.[Some_Artist_-_02_-_Some_Track.mp3].Offered.[1] times, used.[159.3M]throughput.

				Match mpm;
				string regpack;
				
				// The pattern requires Sends and then Queues; Next.Send and Used are read when they
				// follow them. A line lacking Sends or Queues falls through to the pack pattern.
				regpack = @"\+\+.+?Sends.?\[\s*(\d+)\s*/\s*(\d+)\].+?Queues.?\[\s*(\d+)\s*/\s*(\d+)\](?:.+?Next\.Send.\[(.+?)\])?(?:.+?Used.\[(.+?)\])?";
				mpm = Regex.Match(message, regpack);
				if (mpm.Success)
				{
					//++ [XDCC] (2) [  0 /  8] - [  0 /  8]  `XDCC SEND` or `XDCC QUEUE` for TXT lists.
					string slotused="";
					string slottotal="";
					
					slotused=mpm.Groups[3].Value;
					slottotal=mpm.Groups[4].Value;
					
					xdccbot.TotalSlots = slottotal;
					// Free slots are derived from the queue pair, not the sends pair: for
					// "Queues.[1 / 5]" this stores 5 - 1 = 4. Both values are digit-only captures,
					// so int.Parse cannot fail here.
					xdccbot.FreeSlots = (int.Parse(slottotal) - int.Parse(slotused)).ToString();
					return;
				}
				else
				{
					regpack = @"\+\+\s\[#(\d+)\]\s\((\d+)x\|(\d+\.?\d*\w+)\)\s-\s(.*)";
					mpm = Regex.Match(message, regpack);
					if (mpm.Success)
					{
						string packnum;
						string packgets;
						string packsize;
						string packtitle;

						packnum = mpm.Groups[1].Value;
						packgets = mpm.Groups[2].Value;
						packsize = mpm.Groups[3].Value.Trim();
						packtitle = mpm.Groups[4].Value;
						
						Pack pkt = new Pack(packnum, packgets, packsize, packtitle, xdccbot);
						if (!xdccbot.PackExists(pkt))
							xdccbot.Packs.Add(pkt);
						return;
					}
					else
					{
						//++ Snagged.[Some_Artist_-_02_-_Some_Track.mp3].Offered.[1] times, used.[159.3M]throughput.
						regpack = @"\+\+.+?Snagged.\[(.+?)\].+?Offered.\[(\d+)\].+?used.\[(\d+\.?\d*\w+)\]";
						mpm = Regex.Match(message, regpack);
						if (mpm.Success)
						{
							string servedpacks = "";

							servedpacks = mpm.Groups[2].Value;

							xdccbot.ServedPacks = servedpacks;
							return;
						}
					}
				}
			}
			else if (type == 2)
			{
				//active client messages are not parsed
			}
			else if (type == 3)
			{
				//++ Query ++ (XdCC)  Sends:0/8  Queues:0/8  Total Sent:10.13MB  Total Queued:2.61MB   Total Bandwidth:10.13MB
				//++ Query ++ (XdCC) Max Bw:5120K/s  Force Send:Yes  Get List:Offline  Passive:No  Req To Send:Yes  List:SpreadSheet
				//++ Query ++ (XdCC) 7262 Packs, Offering 2003.70G
				
				Match tmpm;
				string regtype = @".+?Sends:(\d+)/(\d+)\s+?Queues:(\d+)/(\d+)";
				tmpm = Regex.Match(message, regtype);
				if (tmpm.Success)
				{
					string qslot = tmpm.Groups[3].Value;
					string tqslot = tmpm.Groups[4].Value;

					xdccbot.TotalSlots = tqslot;
					// Queue figures drive the slot count here too: "Queues:2/8" gives TotalSlots 8
					// and FreeSlots 8 - 2 = 6.
					xdccbot.FreeSlots = (int.Parse(tqslot) - int.Parse(qslot)).ToString();
					return;
				}
				else
				{
					//Current BW:1.6M/s   Record CPS:10.8M/sec  Current Speed:1.6M/s
					regtype = @".+?Current BW:(.+?)\s+?Record CPS:(.+)";
					tmpm = Regex.Match(message, regtype);
					if (tmpm.Success)
					{
						string cbw = "";
						string rcb = "";
						
						cbw = tmpm.Groups[1].Value;
						rcb = tmpm.Groups[2].Value;
						xdccbot.CurrentBandWidth = cbw;
						xdccbot.RecordSpeed = rcb;
					}
				}
			}
		}

		/// <summary>
		/// Returns the bot's own pack collection, not a copy, or an empty new collection when the
		/// nick is unknown.
		/// </summary>
		public PackCollection GetPacketsFromServer(string nick)
		{
			PackCollection packets = new PackCollection();
			XDCCBot bot = XDCCBots[nick];
			if (bot!=null)
				packets = bot.Packs;
			return packets;
		}

		/// <summary>
		/// Title match ignores case and skips packs of the bot named by nick, so callers can find
		/// the same file on other bots.
		/// </summary>
		public PackCollection GetPacketsWithTitle(string title, string nick)
		{
			PackCollection pk = new PackCollection();
			foreach(XDCCBot bot in xdccbots)
			{
				foreach(Pack pkt in bot.Packs)
				{
					if (pkt.PackTitle.ToUpper() == title.ToUpper() && bot.Nick != nick)
						pk.Add(pkt);
				}
			}
			return pk;
		}

		/// <summary>
		/// Returns -1 both when the nick is unknown and when FreeSlots is not a whole number, such
		/// as "n/a".
		/// </summary>
		public int GetPacketServerFreeSlots(string nick)
		{
			foreach (XDCCBot bot in xdccbots)
			{
				if (bot.Nick == nick)
				{
					int c=-1;
					try
					{
						c=int.Parse(bot.FreeSlots);
					}
					catch {}
					return c;
				}
			}
			return -1;
		}

		public int GetTotalOnlinePackets()
		{
			return intCurrentPackets;
		}

		public int GetTotalPackets()
		{
			return intTotalPackets;
		}

		public int GetTotalPacketServers()
		{
			return intTotalPacketServers;
		}

		public int GetCurrentOnlinePacketServers()
		{
			return intCurrentPacketServers;
		}

		/// <summary>
		/// Total is kept in megabytes; 2048 is shown as "2.0GB", 512.25 as "512.3MB".
		/// </summary>
		public string GetTotalSize()
		{
			string s="";
			if (dTotalSize < 1024)
				s = dTotalSize.ToString("0.0")+"MB";
			else
				s = (dTotalSize/1024).ToString("0.0")+"GB";
			return s;
		}

		/// <summary>
		/// Handlers are attached when a bot enters the collection and detached on removal, so a
		/// removed bot no longer feeds the manager's events or counters.
		/// </summary>
		private void xdccbots_OnXDCCBotAdded(XDCCBot xdccbot)
		{
			xdccbot.OnPackAdded +=new XDCCBot.XDCCBotEventHandler(xdccbot_OnPackAdded);
			xdccbot.OnSlotStatusChanged +=new XDCCBot.XDCCBotHandler(xdccbot_OnSlotStatusChanged);
			xdccbot.OnOnlineStatusChanged +=new XDCCBot.XDCCBotHandler(xdccbot_OnOnlineStatusChanged);
			xdccbot.OnNickChanged +=new XDCCBot.XDCCBotHandler(xdccbot_OnNickChanged);
		}

		private void xdccbots_OnXDCCBotRemoved(XDCCBot xdccbot)
		{
			xdccbot.OnPackAdded -=new XDCCBot.XDCCBotEventHandler(xdccbot_OnPackAdded);
			xdccbot.OnSlotStatusChanged -=new XDCCBot.XDCCBotHandler(xdccbot_OnSlotStatusChanged);
			xdccbot.OnOnlineStatusChanged -=new XDCCBot.XDCCBotHandler(xdccbot_OnOnlineStatusChanged);
			xdccbot.OnNickChanged -=new XDCCBot.XDCCBotHandler(xdccbot_OnNickChanged);
		}

		private void xdccbot_OnPackAdded(Pack pack)
		{
			intCurrentPackets++;
			intTotalPackets++;
			try
			{
				float size = 0;
				string t = "";
				// Units are checked in the order G, M, K, and the first letter found wins; "1.5G"
				// adds 1536 MB and "512K" adds 0.5 MB. A size without these letters or that fails
				// to parse adds nothing, but the pack counters still rise.
				if (pack.PackSize.IndexOf("G") != -1)
				{
					t = pack.PackSize.Replace("G", "");
					size = float.Parse(t) *1024;
				}
				else if (pack.PackSize.IndexOf("M") != -1)
				{
					t = pack.PackSize.Replace("M", "");
					size = float.Parse(t);
				}
				else if (pack.PackSize.IndexOf("K") != -1)
				{
					t = pack.PackSize.Replace("K", "");
					size = float.Parse(t) /1024;
				}
				dTotalSize += size;
			} catch {}
			if (OnXDCCBotPackAdded != null)
				OnXDCCBotPackAdded(pack);
		}

		/// <summary>
		/// Only a tracked old nick is renamed; the previous nick is kept in OldNick.
		/// </summary>
		public void CheckNickForChange(string onick, string nnick)
		{
			XDCCBot xdccbot;
			xdccbot = this.xdccbots[onick];
			if (xdccbot != null)
			{
				xdccbot.Nick = nnick;
				xdccbot.OldNick = onick;
			}
		}

		public void ProcessUserJoinedMessage(string nick)
		{
			XDCCBot xdccbot;
			xdccbot = this.xdccbots[nick];
			if (xdccbot != null)
			{
				xdccbot.IsOnline = true;
			}
		}

		public bool CheckIfBotIsOnline(string nick)
		{
			XDCCBot xdccbot;
			xdccbot = this.xdccbots[nick];
			if (xdccbot != null)
			{
				return xdccbot.IsOnline;
			}
			return false;
		}

		public void ProcessUserQuitMessage(string nick)
		{
			XDCCBot xdccbot;
			xdccbot = this.xdccbots[nick];
			if (xdccbot != null)
			{
				xdccbot.IsOnline = false;
			}
		}

		private void xdccbot_OnSlotStatusChanged(XDCCBot xdccbot)
		{
			if (OnXDCCBotSlotStatusChanged != null)
				OnXDCCBotSlotStatusChanged(xdccbot);
		}

		private void xdccbot_OnOnlineStatusChanged(XDCCBot xdccbot)
		{
			if (OnXDCCBotOnlineStatusChanged != null)
				OnXDCCBotOnlineStatusChanged(xdccbot);
		}

		private void xdccbot_OnNickChanged(XDCCBot xdccbot)
		{
			if (OnXDCCBotNickChanged != null)
				OnXDCCBotNickChanged(xdccbot);
		}
	}
}
