/*
 * Feeds channel ad lines, nick changes, joins and quits to XDCCBotManager and checks the bots and
 * packs it builds. NewManager wires every bot event to a counter field. xUnit makes a new instance
 * of the test class for each test, so the counters start at zero in each test. Bots are looked up
 * by nick string or by index in creation order.
 */
using System;
using System.Windows.Forms;
using XDCCHandler;
using Xunit;

namespace Spider.Tests
{
	/// <summary>
	/// Bots and packs from channel ads, fed to XDCCBotManager as NetworkManager hands them on.
	/// </summary>
	public class XDCCTests
	{
		/// <summary>
		/// Counts of each manager event, raised by the handlers NewManager attaches.
		/// </summary>
		private int intCreated;
		private int intPacks;
		private int intSlots;
		private int intOnline;
		private int intNick;

		private XDCCBotManager NewManager()
		{
			XDCCBotManager m = new XDCCBotManager(new ContainerControl());
			m.OnXDCCBotCreated += new XDCCBot.XDCCBotHandler(delegate(XDCCBot b) { intCreated++; });
			m.OnXDCCBotPackAdded += new XDCCBot.XDCCBotEventHandler(delegate(Pack p) { intPacks++; });
			m.OnXDCCBotSlotStatusChanged += new XDCCBot.XDCCBotHandler(delegate(XDCCBot b) { intSlots++; });
			m.OnXDCCBotOnlineStatusChanged += new XDCCBot.XDCCBotHandler(delegate(XDCCBot b) { intOnline++; });
			m.OnXDCCBotNickChanged += new XDCCBot.XDCCBotHandler(delegate(XDCCBot b) { intNick++; });
			return m;
		}

		private static void AssertPack(Pack p, string number, string downloads, string size, string title)
		{
			Assert.Equal(number, p.PackNumber);
			Assert.Equal(downloads, p.Downloads);
			Assert.Equal(size, p.PackSize);
			Assert.Equal(title, p.PackTitle);
		}

		// The lines Debian's iroffer 1.4 sends to its channel (-plist), colour codes stripped as
		// Network does before handing them on.
		private static readonly string[] IrofferAd = new string[] {
			"** 2 packs **  4 of 4 slots open",
			"** Bandwidth Usage ** Current: 0.0KB/s,",
			"** To request a file, type \"/msg TestBotDCC xdcc send #x\" **",
			"** To request details, type \"/msg TestBotDCC xdcc info #x\" **",
			"#1  0x [1.5M] Some_Test_File.bin",
			"#2  0x [ <1K] small.txt",
			"Total Offered: 1.5 MB  Total Transferred: 0.00 MB" };

		[Fact]
		public void IrofferAdGivesBotWithPacksAndSlots()
		{
			XDCCBotManager m = NewManager();
			foreach (string line in IrofferAd)
			{
				// Every line of the ad, including banners and totals, counts as a bot message.
				Assert.True(XDCCBotManager.IsXDCCBotMessage(line));
				m.ProcessXDCCAdMessage("TestBotDCC", "Local", line);
			}

			Assert.Equal(1, m.XDCCBots.Count);
			XDCCBot bot = m.XDCCBots["TestBotDCC"];
			Assert.Equal("Local", bot.Network);
			Assert.True(bot.IsOnline);
			// From "4 of 4 slots open" the bot gets 4 free and 4 total; pack numbers lose the '#',
			// and the bracketed " <1K" size is trimmed to "<1K".
			Assert.Equal("4", bot.FreeSlots);
			Assert.Equal("4", bot.TotalSlots);
			Assert.Equal(2, bot.Packs.Count);
			AssertPack(bot.Packs[0], "1", "0", "1.5M", "Some_Test_File.bin");
			AssertPack(bot.Packs[1], "2", "0", "<1K", "small.txt");
			// Seven lines create one bot and raise one pack event per pack line.
			Assert.Equal(1, intCreated);
			Assert.Equal(2, intPacks);
		}

		[Fact]
		public void CommentedPackFormatsGiveNumberDownloadsSizeTitle()
		{
			XDCCBotManager m = NewManager();
			// Three layouts: number, then [2x], then a padded size in brackets; number with
			// leading zeros, then 3x; and [#7] followed by (downloads|size). The number keeps its
			// zeros, as in "001".
			m.ProcessXDCCAdMessage("Bot", "Net", "** :::::   #89 [2x]  [     669.0M] Reaper_128_-_Reaper_a.k.a._D-Blo.mp3");
			m.ProcessXDCCAdMessage("Bot", "Net", "#001 3x [698.1M] Dissonance_(iTunes)_[Bobby_Ebb_&_Lev_Berman%2FInsomniacs_Orch.mp3");
			m.ProcessXDCCAdMessage("Bot", "Net", "++ [#7] (3x|162.5M) - Some_Artist_-_02_-_Some_Track.mp3");

			PackCollection packs = m.GetPacketsFromServer("Bot");
			Assert.Equal(3, packs.Count);
			AssertPack(packs[0], "89", "2", "669.0M", "Reaper_128_-_Reaper_a.k.a._D-Blo.mp3");
			// Brackets and %2F inside a title are kept as they stand.
			AssertPack(packs[1], "001", "3", "698.1M", "Dissonance_(iTunes)_[Bobby_Ebb_&_Lev_Berman%2FInsomniacs_Orch.mp3");
			AssertPack(packs[2], "7", "3", "162.5M", "Some_Artist_-_02_-_Some_Track.mp3");
		}

		[Fact]
		public void IsXDCCBotMessageTellsAdsFromChat()
		{
			// Speed and sends status lines count as ads; ordinary chat and a lone !list do not.
			Assert.True(XDCCBotManager.IsXDCCBotMessage("++ [XDCC] (303) Sends[0 /5].Used.[154K/s].Queues[0 /5].Idle.[100].Max.Cps.[256K]."));
			Assert.True(XDCCBotManager.IsXDCCBotMessage("[XDCC ACTIVE] Record Speed 12555K/s, Min. Speed 2120K/s, [12559K/s]"));
			Assert.True(XDCCBotManager.IsXDCCBotMessage("XDCC SERVER ACTIVE - Current speed:   2.6M/sec, Record Speed:   2.6M/sec"));
			Assert.False(XDCCBotManager.IsXDCCBotMessage("hello, anyone got pack #1?"));
			Assert.False(XDCCBotManager.IsXDCCBotMessage("!list"));
		}

		[Fact]
		public void KnownBotLinesAddNoSecondBotAndUpdateIt()
		{
			XDCCBotManager m = NewManager();
			m.ProcessXDCCAdMessage("Bot", "Net", "** 2 packs **  4 of 4 slots open");
			m.ProcessXDCCAdMessage("Bot", "Net", "[XDCC ACTIVE] Record Speed 12555K/s, Min. Speed 2120K/s, [12559K/s]");
			m.ProcessXDCCAdMessage("Bot", "Net", "++ XDCC Sends:0/8  Queues:2/8");
			m.ProcessXDCCAdMessage("Bot", "Net", "XDCC SERVER ACTIVE - Current speed:   2.6M/sec, Record Speed:   2.6M/sec");
			m.ProcessXDCCAdMessage("Bot", "Net", "++ Snagged.[Some_Artist_-_02_-_Some_Track.mp3].Offered.[12] times, used.[159.3M]throughput.");
			// Five different status lines from one nick give one bot; the Snagged line's Offered
			// count, 12, becomes ServedPacks.
			Assert.Equal(1, m.XDCCBots.Count);
			Assert.Equal(1, intCreated);
			Assert.Equal("12", m.XDCCBots["Bot"].ServedPacks);

			// A repeated ad with the same count is no change.
			intSlots = 0;
			// Free slots go from 4 to 3 here, raising one slot event; the identical next line
			// raises none.
			m.ProcessXDCCAdMessage("Bot", "Net", "** 2 packs **  3 of 4 slots open");
			m.ProcessXDCCAdMessage("Bot", "Net", "** 2 packs **  3 of 4 slots open");
			Assert.Equal("3", m.XDCCBots["Bot"].FreeSlots);
			Assert.Equal(1, intSlots);
		}

		[Fact]
		public void SlotLinesOfManyPacksOrWithoutNextSendGiveSlots()
		{
			XDCCBotManager m = NewManager();
			m.ProcessXDCCAdMessage("Bot", "Net", "** 121 packs **  0 of 4 slots open, Queue: 3/10, Min: 5.0KB/s, Max: 20.0KB/s");
			XDCCBot bot = m.XDCCBots["Bot"];
			Assert.Equal("0", bot.FreeSlots);
			Assert.Equal("4", bot.TotalSlots);
			Assert.Equal("121", bot.ServedPacks);
			// The header's Min field, "5.0KB/s", is kept as MinSpeed; the Queue and Max parts do
			// not stop the match.
			Assert.Equal("5.0KB/s", bot.MinSpeed);

			// The sends/queues line without a next-send field.
			m.ProcessXDCCAdMessage("Bot", "Net", "++ [XDCC] (2) Sends[0 /5].Used.[167K/s].Queues[1 /5].Idle.[0].Max.Cps.[5120K].");
			// Sends[0 /5] with Queues[1 /5] is asserted as 4 free of 5 total.
			Assert.Equal("4", bot.FreeSlots);
			Assert.Equal("5", bot.TotalSlots);
		}

		[Fact]
		public void SameNickOnTwoNetworksGivesTwoBots()
		{
			XDCCBotManager m = NewManager();
			m.ProcessXDCCAdMessage("Bot", "NetA", "** 2 packs **  4 of 4 slots open");
			m.ProcessXDCCAdMessage("Bot", "NetB", "** 2 packs **  1 of 4 slots open");
			m.ProcessXDCCAdMessage("Bot", "NetB", "#1  0x [1.5M] Some_Test_File.bin");
			m.ProcessXDCCAdMessage("Bot", "NetB", "** 2 packs **  1 of 4 slots open");
			// Bots are told apart by nick and network, so "Bot" on NetA and on NetB are two bots.
			// Index 0 is the first one created, and the pack line goes only to the NetB bot.
			Assert.Equal(2, m.XDCCBots.Count);
			Assert.Equal(2, intCreated);
			Assert.Equal("4", m.XDCCBots[0].FreeSlots);
			Assert.Equal("1", m.XDCCBots[1].FreeSlots);
			Assert.Equal(1, m.XDCCBots[1].Packs.Count);
		}

		[Fact]
		public void BotGoesOfflineOnQuitAndFollowsNickChange()
		{
			XDCCBotManager m = NewManager();
			m.ProcessXDCCAdMessage("Bot", "Net", "** 2 packs **  4 of 4 slots open");
			// Quit and join each change the online state and raise one event, two in all.
			m.ProcessUserQuitMessage("Bot");
			Assert.False(m.CheckIfBotIsOnline("Bot"));
			m.ProcessUserJoinedMessage("Bot");
			Assert.True(m.CheckIfBotIsOnline("Bot"));
			Assert.Equal(2, intOnline);

			m.CheckNickForChange("Bot", "Bot2");
			// After the rename the old nick finds nothing, the bot keeps "Bot" as OldNick, and
			// later ads under Bot2 add to the same bot.
			Assert.Null(m.XDCCBots["Bot"]);
			Assert.Equal("Bot", m.XDCCBots["Bot2"].OldNick);
			Assert.Equal(1, intNick);
			m.ProcessXDCCAdMessage("Bot2", "Net", "#1  0x [1.5M] Some_Test_File.bin");
			Assert.Equal(1, m.XDCCBots.Count);
			Assert.Equal(1, m.XDCCBots["Bot2"].Packs.Count);
		}
	}
}
