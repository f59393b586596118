/*
 * Drives the main window against an IrcPeer. StartJoined saves settings, builds frmMain, points
 * its NetworkManager at the peer and plays the server's side of registration and the channel join.
 * The tests then feed bot and file-server ads through the peer and use PumpUntil, which runs the
 * window's message loop until a condition method holds. Each condition reads a field the test sets
 * (bots, dbm, dm, intHistory, lvFServes), so the field must be assigned before its condition is
 * pumped. Private members of the window are reached by name through Field.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using NetworkHandler;
using XDCCHandler;
using DownloadHandler;
using ListViewPlus;
using Spider.Components;

namespace Spider.Tests
{
	/// <summary>
	/// The main window's joins: a bot's ad in a joined channel lists the bot and stores its packs,
	/// and the filter asks the bot for both packs of the ad, each received under its own title; a
	/// file server's row follows its later ads, and a file of it is received by the name it sends.
	/// </summary>
	public class JoinTests
	{
		/// <summary>
		/// If no instance field has that name, GetField returns null and the call throws a
		/// NullReferenceException.
		/// </summary>
		internal static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		internal delegate bool Condition();

		/// <summary>
		/// DoEvents handles the window's pending messages, so work sent to the form's thread can
		/// run. After five seconds the condition is checked once more and a failure is asserted.
		/// </summary>
		internal static void PumpUntil(Condition done)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while(!done() && DateTime.Now < end)
				Application.DoEvents();
			Assert.True(done(), "the join did not happen");
		}

		/// <summary>
		/// The main window as the program starts it, with settings of the test's, connected to the
		/// peer's network and in its channel.
		/// </summary>
		private static frmMain StartJoined(WorkFolder folder, IrcPeer peer, string channel, bool fserves)
		{
			// The settings are saved before the window is created.
			WorkFolder.CopyDatabase();
			SettingsManager settings = new SettingsManager();
			settings.Settings.DownloadFolder = Path.Combine(folder.Path, "Downloads");
			settings.Settings.CheckForNewVersionOnStartUp = false;
			settings.Settings.ListenForFileServerAdvertisements = fserves;
			settings.SaveSettings();

			frmMain form = new frmMain();
			try
			{
				// Reading Handle creates the window handle, which the form must have before work
				// from other threads can be invoked on it.
				IntPtr handle = form.Handle;
				NetworkManager nm = (NetworkManager)Field(form, "networkManager");
				nm.DefaultNick = "spider";
				nm.OtherNicks = new string[] { "spider_" };
				nm.RealName = "Tester";
				nm.Email = "tester@localhost";
				ServerInfo sinfo = new ServerInfo("Local", "127.0.0.1", peer.Port, true);
				sinfo.Channels.Add(new ChannelInfo(channel, "", true));
				nm.servers.Add(sinfo);
				nm.AutoConnectNetworks();

				// The peer plays the server: 001 and 376 end the welcome, the window then joins
				// the saved channel, and the echoed JOIN confirms it.
				peer.Accept();
				peer.Expect("NICK spider");
				peer.Send(":srv 001 spider :Welcome");
				peer.Send(":srv 376 spider :End of MOTD");
				peer.Expect("JOIN " + channel);
				peer.Send(":spider!u@h JOIN :" + channel);
			}
			catch
			{
				form.Dispose();
				throw;
			}
			return form;
		}

		private XDCCBotManager bots;

		private bool BotListed()
		{
			// The indexer gives null until the bot's first ad has been handled; 2 is the pack
			// count of the test's ad.
			return bots.XDCCBots["Bot"] != null && bots.XDCCBots["Bot"].Packs.Count == 2;
		}

		private DatabaseManager dbm;
		private DownloadManager dm;
		private int intHistory;

		private bool Downloaded()
		{
			return dbm.IsPacketDownloadedAlready("file.bin");
		}

		private bool Asked()
		{
			return dm.Queues.Count == 2;
		}

		private bool InHistory()
		{
			// intHistory is set before each pump to the history length to reach: 1, then 2.
			return dm.History.Count == intHistory;
		}

		[Fact]
		public void AdListsBotAndStoresPacksThenBothPacksOfOneBotArriveEachUnderItsTitle()
		{
			using(WorkFolder folder = new WorkFolder())
			using(IrcPeer peer = new IrcPeer())
			{
				frmMain form = StartJoined(folder, peer, "#xdcc", false);
				try
				{
					bots = (XDCCBotManager)Field(form, "xdccBotManager");
					dbm = (DatabaseManager)Field(form, "dbm");
					peer.Send(":Bot!b@h PRIVMSG #xdcc :** 2 packs **  1 of 1 slots open");
					peer.Send(":Bot!b@h PRIVMSG #xdcc :#1  0x [1.5K] file.bin");
					peer.Send(":Bot!b@h PRIVMSG #xdcc :#2  0x [504] small.bin");
					PumpUntil(new Condition(BotListed));
					// A packet with the ad's first title, size and number is expected to give 0
					// once the ad has been stored.
					Assert.Equal(0, dbm.AnalyzePacket(new PacketInfo("file.bin", "1.5K", "1", "0", "Bot", "", "Local", null, null, null)));

					// The filter takes both packs of the ad and asks the bot for them; the bot
					// answers in the order it was asked.
					dm = (DownloadManager)Field(form, "downloadManager");
					PumpUntil(new Condition(Asked));
					// The requests are expected in pack order, #1 before #2.
					peer.Expect("PRIVMSG Bot :\u0001XDCC SEND #1\u0001");
					peer.Expect("PRIVMSG Bot :\u0001XDCC SEND #2\u0001");
					byte[] data = new byte[1500];
					new Random(7).NextBytes(data);
					DCCSender sender = new DCCSender(data, 0);
					peer.Send(":Bot!b@h PRIVMSG spider :\u0001DCC SEND file.bin 2130706433 " + sender.Port + " 1500\u0001");
					// The first file must reach the history and the database before the second
					// offer is sent, so the bot answers in the order it was asked.
					intHistory = 1;
					PumpUntil(new Condition(InHistory));
					PumpUntil(new Condition(Downloaded));
					byte[] small = new byte[504];
					new Random(8).NextBytes(small);
					sender = new DCCSender(small, 0);
					peer.Send(":Bot!b@h PRIVMSG spider :\u0001DCC SEND small.bin 2130706433 " + sender.Port + " 504\u0001");
					intHistory = 2;
					PumpUntil(new Condition(InHistory));

					// The download folder set in StartJoined, ended with "\" so file names can be
					// appended.
					string folderName = Path.Combine(folder.Path, "Downloads") + "\\";
					Assert.Equal(data, File.ReadAllBytes(folderName + "file.bin"));
					Assert.Equal(small, File.ReadAllBytes(folderName + "small.bin"));
					Assert.Equal("file.bin", dm.History[0].Title);
					Assert.Equal("file.bin", dm.History[0].File);
					Assert.Equal("small.bin", dm.History[1].Title);
					Assert.Equal("small.bin", dm.History[1].File);
				}
				finally { form.Dispose(); }
			}
		}

		private ListViewEx lvFServes;

		private bool FServeRowSays(string sends, string queues)
		{
			// Sub-items 4 and 5 hold the sends and the queues, such as "0/1" and "0/5" from the
			// first ad.
			return lvFServes.Items.Count == 1 && lvFServes.Items[0].SubItems[4].Text == sends && lvFServes.Items[0].SubItems[5].Text == queues;
		}

		private bool FServeRowIsFirstSeen()
		{
			return FServeRowSays("0/1", "0/5");
		}

		private bool FServeRowUpdated()
		{
			return FServeRowSays("1/1", "2/5");
		}

		private bool NotesInHistory()
		{
			// History.xml is read from the current folder; the entry must carry the name as sent,
			// with underscores.
			return File.Exists("History.xml") && File.ReadAllText("History.xml").IndexOf("<File>my_notes.txt</File>") != -1;
		}

		[Fact]
		public void FServeRowFollowsLaterAdsAndFileWithSpacesIsReceivedByItsSentName()
		{
			using(WorkFolder folder = new WorkFolder())
			using(IrcPeer peer = new IrcPeer())
			{
				frmMain form = StartJoined(folder, peer, "#files", true);
				try
				{
					lvFServes = (ListViewEx)Field(form, "lvFServes");
					peer.Send(":Stash!s@h PRIVMSG #files :[Fserve Active] - Trigger:[/ctcp Stash files] - Users:[0/5] - Sends:[0/1] - Queues:[0/5] - Note:[Old films]");
					PumpUntil(new Condition(FServeRowIsFirstSeen));
					peer.Send(":Stash!s@h PRIVMSG #files :[Fserve Active] - Trigger:[/ctcp Stash files] - Users:[1/5] - Sends:[1/1] - Queues:[2/5] - Note:[Old films]");
					PumpUntil(new Condition(FServeRowUpdated));

					// the server sends a name's spaces as underscores
					byte[] data = new byte[1500];
					new Random(9).NextBytes(data);
					DCCSender sender = new DCCSender(data, 0);
					((DownloadManager)Field(form, "downloadManager")).ProcessFileRequest("Stash", "Local", "my notes.txt", "my notes.txt", 0, "\\", "1 KB", "", SERVER_TYPE.FSERVE);
					Application.DoEvents();
					peer.Send(":Stash!s@h PRIVMSG spider :\u0001DCC SEND my_notes.txt 2130706433 " + sender.Port + " 1500\u0001");
					PumpUntil(new Condition(NotesInHistory));
				}
				finally { form.Dispose(); }
			}
		}
	}
}
