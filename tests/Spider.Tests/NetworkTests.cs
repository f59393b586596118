/*
 * IrcPeer acts as an IRC server on a loopback port for one client at a time. NetworkTests drives
 * NetworkManager and Network against it: registration with a second nick, PING, joining a saved
 * channel and filling its users, WHOIS, parting, quitting, reading past a bad line and
 * reconnecting after drops. Event handlers store what they receive in fields and set
 * ManualResetEvents that WaitFor waits on; polling loops cover state that raises no event. The
 * other tests cover ServerList loading and saving in networks.xml, irc links turned into saved
 * networks, the colour-code stripper and the parsers of single server lines.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using NetworkHandler;

namespace Spider.Tests
{
	/// <summary>
	/// A small IRC server of the tests' own on 127.0.0.1: takes one client, reads its lines and
	/// sends lines back. Every wait ends after a few seconds.
	/// </summary>
	public class IrcPeer : IDisposable
	{
		private TcpListener listener;
		private TcpClient client;
		private StreamReader reader;
		private StreamWriter writer;

		/// <summary>
		/// Chosen by the system, since the listener starts on port 0; clients connect to it.
		/// </summary>
		public int Port;

		public IrcPeer()
		{
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		/// <summary>
		/// Fails the test after five seconds with no client instead of hanging. It can be called
		/// again after Close to take a reconnect.
		/// </summary>
		public void Accept()
		{
			IAsyncResult ar = listener.BeginAcceptTcpClient(null, null);
			Assert.True(ar.AsyncWaitHandle.WaitOne(5000), "no client connected");
			client = listener.EndAcceptTcpClient(ar);
			// ReadLine throws after five seconds of silence instead of waiting forever.
			client.ReceiveTimeout = 5000;
			reader = new StreamReader(client.GetStream());
			writer = new StreamWriter(client.GetStream());
			// IRC lines end in "\r\n", and AutoFlush makes each Send reach the client at once.
			writer.NewLine = "\r\n";
			writer.AutoFlush = true;
		}

		/// <summary>
		/// Reads lines until one starts with the given text; returns it.
		/// </summary>
		public string Expect(string start)
		{
			// Skips every line that does not match. A null line means the client closed the
			// connection, and the assert fails.
			while(true)
			{
				string line = reader.ReadLine();
				Assert.NotNull(line);
				if(line.StartsWith(start))
					return line;
			}
		}

		public void Send(string line)
		{
			writer.WriteLine(line);
		}

		public void Close()
		{
			// Only the client is closed; the listener stays open, so a reconnect can still be
			// accepted.
			client.Close();
		}

		public void Dispose()
		{
			// The client is null when Accept never ran.
			if(client != null) client.Close();
			listener.Stop();
		}

		public static void WaitFor(ManualResetEvent ev)
		{
			Assert.True(ev.WaitOne(5000), "event not raised");
		}
	}

	public class NetworkTests
	{
		private NetworkManager NewManager()
		{
			NetworkManager nm = new NetworkManager(null);
			nm.DefaultNick = "spider";
			nm.OtherNicks = new string[] { "spider_" };
			nm.RealName = "Tester";
			nm.Email = "tester@localhost";
			return nm;
		}

		private string strConnectedHost;
		private string strIdleNick;
		private DateTime dtSignOn;
		private string strEndOfWhoIsNick;
		private ManualResetEvent evConnected = new ManualResetEvent(false);
		private ManualResetEvent evDisconnected = new ManualResetEvent(false);
		private ManualResetEvent evEndOfWhoIs = new ManualResetEvent(false);

		/// <summary>
		/// Handlers run on the manager's threads. Their fields are read only after the matching
		/// WaitFor, which orders the write before the read.
		/// </summary>
		private void nm_OnNetworkConnected(object sender, Network.NetworkEventArgs e)
		{
			strConnectedHost = e.Host;
			evConnected.Set();
		}

		private void nm_OnNetworkDisconnected(object sender, Network.NetworkEventArgs e)
		{
			evDisconnected.Set();
		}

		/// <summary>
		/// Sets no event: its values are read after the end-of-WHOIS event, which comes with the
		/// later 318 reply.
		/// </summary>
		private void nm_ReplyWhoIsIdle(object sender, Network.ReplyWhoIsIdleEventArgs e)
		{
			strIdleNick = e.ReplyWhoIsIdle.Nick;
			dtSignOn = e.ReplyWhoIsIdle.SignOnTime;
		}

		private void nm_ReplyEndOfWhoIs(object sender, Network.ReplyEndOfWhoIsEventArgs e)
		{
			strEndOfWhoIsNick = e.ReplyEndOfWhoIs.Nick;
			evEndOfWhoIs.Set();
		}

		/// <summary>
		/// Polls up to 50 times 100 ms, five seconds in all, then asserts the count.
		/// </summary>
		private static void WaitUntil(NetworkManager nm, string channel, int users)
		{
			for(int i = 0; i < 50 && nm.GetTotalUsersInChannel("Local", channel) != users; i++)
				Thread.Sleep(100);
			Assert.Equal(users, nm.GetTotalUsersInChannel("Local", channel));
		}

		[Fact]
		public void ConnectsRegistersJoinsSavedChannelAndListsUsers()
		{
			using(new WorkFolder())
			using(IrcPeer peer = new IrcPeer())
			{
				NetworkManager nm = NewManager();
				ServerInfo sinfo = new ServerInfo("Local", "127.0.0.1", peer.Port, true);
				sinfo.Channels.Add(new ChannelInfo("#spider", "", true));
				nm.servers.Add(sinfo);
				nm.OnNetworkConnected += new Network.NetworkEventHandler(nm_OnNetworkConnected);
				nm.OnNetworkDisconnected += new Network.NetworkEventHandler(nm_OnNetworkDisconnected);
				nm.ReplyWhoIsIdle += new Network.ReplyWhoIsIdleEventHandler(nm_ReplyWhoIsIdle);
				nm.ReplyEndOfWhoIs += new Network.ReplyEndOfWhoIsEventHandler(nm_ReplyEndOfWhoIs);

				nm.AutoConnectNetworks();
				peer.Accept();
				// The USER line must end in the real name given in NewManager.
				Assert.EndsWith(":Tester", peer.Expect("USER "));
				peer.Expect("NICK spider");
				IrcPeer.WaitFor(evConnected);
				Assert.Equal("127.0.0.1", strConnectedHost);
				Assert.True(nm.CheckIfNetworkIsConnected("Local"));

				// The nick is taken: the other nick follows.
				peer.Send(":srv 433 * spider :Nickname is already in use");
				peer.Expect("NICK spider_");
				peer.Send("PING :abc123");
				peer.Expect("PONG :abc123");

				// End of the welcome: the saved channel is joined, and NAMES fills its users.
				peer.Send(":srv 001 spider_ :Welcome");
				peer.Send(":srv 376 spider_ :End of MOTD");
				peer.Expect("JOIN #spider");
				peer.Send(":spider_!u@h JOIN :#spider");
				peer.Send(":srv 332 spider_ #spider :Loopback topic");
				// Three names, two with the @ and + prefixes; "op" must count as online, so the
				// prefix is not part of the nick.
				peer.Send(":srv 353 spider_ = #spider :spider_ @op +voice");
				peer.Send(":srv 366 spider_ #spider :End of NAMES list");
				WaitUntil(nm, "#spider", 3);
				Assert.Equal("Loopback topic", nm.GetChannelTitle("Local", "#spider"));
				Assert.True(nm.CheckIfNickIsOnline("Local", "op"));

				// A user's details: WHOIS goes out, the replies come back through the manager.
				Assert.True(nm.GetUserInfo("Local", "op", true, true));
				peer.Expect("WHOIS op");
				peer.Send(":srv 317 spider_ op 12 1000000000 :seconds idle, signon time");
				peer.Send(":srv 318 spider_ op :End of WHOIS list");
				IrcPeer.WaitFor(evEndOfWhoIs);
				Assert.Equal("op", strIdleNick);
				Assert.Equal("op", strEndOfWhoIsNick);
				// The 317 reply carries 12 idle seconds and the sign-on time 1000000000 as seconds
				// since the Unix epoch, 2001-09-09 01:46:40 UTC, compared in local time.
				Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc).ToLocalTime(), dtSignOn);

				// Leaving: our own PART takes the channel away.
				nm.LeaveChannel("Local", "#spider");
				peer.Expect("PART #spider");
				peer.Send(":spider_!u@h PART #spider :bye");
				// Polls up to five seconds for the status to become "Not Joined" after the echoed
				// PART.
				for(int i = 0; i < 50 && nm.GetChannelStatus("Local", "#spider") != "Not Joined"; i++)
					Thread.Sleep(100);
				Assert.Equal("Not Joined", nm.GetChannelStatus("Local", "#spider"));

				nm.DisconnectAllNetworks();
				peer.Expect("QUIT");
				peer.Close();
				// The peer closing the socket after QUIT must raise the disconnect event.
				IrcPeer.WaitFor(evDisconnected);
				Assert.False(nm.CheckIfNetworkIsConnected("Local"));
			}
		}

		private ManualResetEvent evClosedNotice = new ManualResetEvent(false);

		private void n_OnConnectionClosedNotice(object sender, Network.XDCCConnectionCloseEventArgs e)
		{
			evClosedNotice.Set();
		}

		[Fact]
		public void ReadsOnPastABadLineHearsABotCloseAndReconnectsAfterEachDrop()
		{
			// The statics are saved here and restored in finally so later tests see their
			// defaults; 300 ms and 2 retries keep the drops short.
			int interval = Network.RECONNECT_INTERVAL, retries = Network.MAX_RETRIES;
			Network.RECONNECT_INTERVAL = 300;
			Network.MAX_RETRIES = 2;
			try
			{
				using(new WorkFolder())
				using(IrcPeer peer = new IrcPeer())
				{
					Network n = new Network("Tester", new string[] { "spider_" }, "tester@localhost", "spider", false, new ServerInfo("Local", "127.0.0.1", peer.Port, true));
					n.OnConnectionClosedNotice += new Network.NetworkXDCCConnectionCloseEventHandler(n_OnConnectionClosedNotice);
					n.Connect();
					peer.Accept();
					peer.Expect("NICK spider");

					// A JOIN without a channel fails to parse; the PING behind it in the same read is answered.
					peer.Send(":x!u@h JOIN\r\nPING :after");
					peer.Expect("PONG :after");
					peer.Send(":Bot!b@h NOTICE spider :** Closing Connection: Transfer Canceled By User");
					IrcPeer.WaitFor(evClosedNotice);

					// Every drop is followed by a reconnect, however many drops came before.
					for(int i = 0; i < 2; i++)
					{
						peer.Close();
						peer.Accept();
						peer.Expect("NICK spider");
					}
					// Stops the reconnects before the peer is disposed.
					n.Disconnect();
				}
			}
			finally
			{
				Network.RECONNECT_INTERVAL = interval;
				Network.MAX_RETRIES = retries;
			}
		}

		[Fact]
		public void ServerListLoadsPastABadRowAndTellsWhenItCannotWrite()
		{
			using(new WorkFolder())
			{
				// The first row lacks Port and AutoConnect; only the second, complete row must be
				// loaded.
				File.WriteAllText("networks.xml", "<Networks><NetworkInfo><Network>bad</Network><Host>h</Host></NetworkInfo>"
					+ "<NetworkInfo><Network>good</Network><Host>irc.good.net</Host><Port>6667</Port><AutoConnect>true</AutoConnect></NetworkInfo></Networks>");
				ServerList list = new ServerList();
				list.LoadServersList();
				Assert.Equal(1, list.Count);
				Assert.Equal("irc.good.net", list[0].Host);
				Assert.True(list.SaveServersList());

				File.Delete("networks.xml");
				// A folder in the file's place makes the write fail; both save and add report it
				// by returning false.
				Directory.CreateDirectory("networks.xml");
				Assert.False(list.SaveServersList());
				Assert.False(list.AddServerInfo(new ServerInfo("other", "irc.other.net", 6667, true)));
			}
		}

		[Fact]
		public void IrcLinksAddNetworksAndChannelsThatAreSavedAndLoadedBack()
		{
			using(new WorkFolder())
			{
				NetworkManager nm = NewManager();
				// Off, so adding a network from a link does not try to connect.
				nm.ConnectNetworkOnAdd = false;
				nm.ProcessIrcLink("irc://irc.example.net:7000/#first");
				nm.ProcessIrcLink("irc://irc.example.net:7000/second");
				nm.ProcessIrcLink("irc://chat.other.org/third");
				// A port that is not a number: the link is ignored.
				nm.ProcessIrcLink("irc://127.0.0.1:16x11/#chan");

				// A second manager reads the file, proving the links were saved and not only kept
				// in memory.
				NetworkManager loaded = NewManager();
				loaded.LoadServersList();
				// The asserts show the network name taken from the host: "irc.example.net" gives
				// "example" and "chat.other.org" gives "chat.other". A link without a port gets
				// 6667, and a channel without "#" gains one.
				Assert.Equal(new string[] { "example", "chat.other" }, loaded.GetAllNetworks());
				ServerInfo sinfo = loaded.GetServerInfo("example");
				Assert.Equal("irc.example.net", sinfo.Host);
				Assert.Equal(7000, sinfo.Port);
				Assert.True(sinfo.AutoConnect);
				Assert.Equal(2, sinfo.Channels.Count);
				Assert.Equal("#first", sinfo.Channels[0].Channel);
				Assert.Equal("#second", sinfo.Channels[1].Channel);
				Assert.True(sinfo.Channels[1].AutoJoin);
				Assert.Equal(6667, loaded.GetServerInfo("chat.other").Port);
				Assert.Equal("#third", loaded.GetChannelsList("chat.other")[0].Channel);
			}
		}

		[Fact]
		public void StripCodesRemovesColoursAlsoAtTheEnd()
		{
			string c = ((char)3).ToString();
			string b = ((char)2).ToString();
			// Ctrl-C with "04,12" removes both colour numbers, Ctrl-B pairs go, and Ctrl-C "09"
			// just before the last word must still be removed.
			Assert.Equal("red and " + "bold end", new IrcCodeHandler.StripCodes(c + "04,12red" + c + " and " + b + "bold" + b + " " + c + "09end").Text);
			Assert.Equal("hi", new IrcCodeHandler.StripCodes(c + "12hi").Text);
		}

		[Fact]
		public void ServerRepliesGiveTheNickSignOnTimeAndSize()
		{
			Assert.Equal("ghost", ServerResponses.ErrorNoSuchNick(":srv 401 me ghost :No such nick/channel").Nick);
			Assert.Equal("bob", ServerResponses.ReplyEndOfWhoIs(":srv 318 me bob :End of WHOIS list").Nick);
			RPL_WHOISCHANNELS channels = ServerResponses.ReplyWhoIsChannels(":srv 319 me bob :@#a #b");
			Assert.Equal("bob", channels.Nick);
			Assert.Equal(new DateTime(2001, 9, 9, 1, 46, 40, DateTimeKind.Utc).ToLocalTime(),
				ServerResponses.ReplyWhoIsIdle(":srv 317 me bob 5 1000000000 :seconds idle").SignOnTime);
			Assert.Equal("h.example", ServerResponses.Quit(":bob!b@h.example QUIT :bye").UserInformation.Host);

			// A sender whose host is an IPv6 address.
			PRIVMSG msg = ServerResponses.PrivateMessage(":bob!b@2001:db8::1 PRIVMSG me :hi: there");
			// The host keeps its colons, and the message keeps "hi: there" whole; only the " :"
			// after the target starts the text.
			Assert.Equal("2001:db8::1", msg.UserInformation.Host);
			Assert.Equal("hi: there", msg.Message);

			Network.XDCCFileSendNoticeEventArgs notice = new Network.XDCCFileSendNoticeEventArgs(
				"*** Sending you pack #3 (\"file.bin\"), which is 12MB. (resume supported)", "bot", "Local");
			// The pack number keeps its "#", and the size is the text after "which is", without
			// the period.
			Assert.Equal("#3", notice.PackNunmber);
			Assert.Equal("12MB", notice.Size);

			// The two-star form of the same notice, as iroffer sends it.
			notice = new Network.XDCCFileSendNoticeEventArgs(
				"** Sending you pack #3 (\"file.bin\"), which is 12MB. (resume supported)", "bot", "Local");
			Assert.Equal("#3", notice.PackNunmber);
			Assert.True(notice.IsResumable);
		}
	}
}
