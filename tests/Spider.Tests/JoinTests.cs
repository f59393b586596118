using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using NetworkHandler;
using XDCCHandler;
using DownloadHandler;
using Spider.Components;

namespace Spider.Tests
{
	/// <summary>
	/// The main window's joins: a bot's ad in a joined channel lists the bot and stores its pack,
	/// and a pack asked for is requested from the bot and received into the download folder.
	/// </summary>
	public class JoinTests
	{
		private static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		private delegate bool Condition();

		private static void PumpUntil(Condition done)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while(!done() && DateTime.Now < end)
				Application.DoEvents();
			Assert.True(done(), "the join did not happen");
		}

		private XDCCBotManager bots;

		private bool BotListed()
		{
			return bots.XDCCBots["Bot"] != null && bots.XDCCBots["Bot"].Packs.Count == 1;
		}

		private DatabaseManager dbm;

		private bool Downloaded()
		{
			return dbm.IsPacketDownloadedAlready("file.bin");
		}

		private bool InHistory()
		{
			return File.Exists("History.xml") && File.ReadAllText("History.xml").IndexOf("file.bin") != -1;
		}

		[Fact]
		public void AdListsBotAndStoresPackThenAskedPackIsReceived()
		{
			using(WorkFolder folder = new WorkFolder())
			using(IrcPeer peer = new IrcPeer())
			{
				Directory.CreateDirectory("Data");
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("Data", "data.db")), Path.Combine("Data", "data.db"));
				SettingsManager settings = new SettingsManager();
				settings.Settings.DownloadFolder = Path.Combine(folder.Path, "Downloads");
				settings.Settings.CheckForNewVersionOnStartUp = false;
				settings.SaveSettings();

				frmMain form = new frmMain();
				try
				{
					IntPtr handle = form.Handle;
					NetworkManager nm = (NetworkManager)Field(form, "networkManager");
					bots = (XDCCBotManager)Field(form, "xdccBotManager");
					dbm = (DatabaseManager)Field(form, "dbm");
					nm.DefaultNick = "spider";
					nm.OtherNicks = new string[] { "spider_" };
					nm.RealName = "Tester";
					nm.Email = "tester@localhost";
					ServerInfo sinfo = new ServerInfo("Local", "127.0.0.1", peer.Port, true);
					sinfo.Channels.Add(new ChannelInfo("#xdcc", "", true));
					nm.servers.Add(sinfo);
					nm.AutoConnectNetworks();

					peer.Accept();
					peer.Expect("NICK spider");
					peer.Send(":srv 001 spider :Welcome");
					peer.Send(":srv 376 spider :End of MOTD");
					peer.Expect("JOIN #xdcc");
					peer.Send(":spider!u@h JOIN :#xdcc");
					peer.Send(":Bot!b@h PRIVMSG #xdcc :** 1 packs **  1 of 1 slots open");
					peer.Send(":Bot!b@h PRIVMSG #xdcc :#1  0x [1.5K] file.bin");
					PumpUntil(new Condition(BotListed));
					Assert.Equal(0, dbm.AnalyzePacket(new PacketInfo("file.bin", "1.5K", "1", "0", "Bot", "", "Local", null, null, null)));

					byte[] data = new byte[1500];
					new Random(7).NextBytes(data);
					DCCSender sender = new DCCSender(data, 0);
					((DownloadManager)Field(form, "downloadManager")).ProcessFileRequest("Bot", "Local", "file.bin", "file.bin", 1, "", "1.5K", "", SERVER_TYPE.XDCC);
					Application.DoEvents();
					peer.Expect("PRIVMSG Bot :\u0001XDCC SEND #1\u0001");
					peer.Send(":Bot!b@h PRIVMSG spider :\u0001DCC SEND file.bin 2130706433 " + sender.Port + " 1500\u0001");
					PumpUntil(new Condition(InHistory));
					PumpUntil(new Condition(Downloaded));
				}
				finally { form.Dispose(); }
			}
		}
	}
}
