/*
 * Tests the version check and bot ad parsing without a network. Each check request goes through a
 * one-shot HTTP peer on the loopback address, set as WebRequest's default proxy, which records the
 * request line and returns a fixed body. Tests restore the previous proxy afterwards because it is
 * process-wide.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;
using Spider.Components;
using SolsaVex.Net;

namespace Spider.Tests
{
	/// <summary>
	/// The version check goes through an HTTP peer of the test's own on 127.0.0.1 acting as the
	/// proxy (the update service's name stays in the URL); BotHandler reads a bot's ad lines.
	/// </summary>
	public class VersionTests
	{
		/// <summary>
		/// Answers one proxied request with the given body and hands back its request line.
		/// </summary>
		private class ProxyPeer
		{
			private TcpListener listener;
			private string strAnswer;
			public string RequestLine;
			public ManualResetEvent Done = new ManualResetEvent(false);

			public ProxyPeer(string answer)
			{
				strAnswer = answer;
				// Port 0 lets the system pick a free port, which Proxy reads back.
				listener = new TcpListener(IPAddress.Loopback, 0);
				listener.Start();
				Thread th = new Thread(new ThreadStart(Serve));
				th.IsBackground = true;
				th.Start();
			}

			public WebProxy Proxy
			{
				get { return new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/"); }
			}

			/// <summary>
			/// Serves one connection only: it keeps the request line, skips headers up to the blank
			/// line, replies with HTTP/1.0 200 and a Content-Length, then closes. Errors are
			/// swallowed, but finally always stops the listener and sets Done.
			/// </summary>
			private void Serve()
			{
				try
				{
					using(TcpClient client = listener.AcceptTcpClient())
					{
						client.ReceiveTimeout = 5000;
						NetworkStream stream = client.GetStream();
						StreamReader reader = new StreamReader(stream, Encoding.ASCII);
						RequestLine = reader.ReadLine();
						while(reader.ReadLine() != "") {}
						byte[] body = Encoding.ASCII.GetBytes(strAnswer);
						byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
						stream.Write(head, 0, head.Length);
						stream.Write(body, 0, body.Length);
					}
				}
				catch {}
				finally
				{
					listener.Stop();
					Done.Set();
				}
			}
		}

		[Fact]
		public void CheckAsksUpdateServiceWithVersionThroughProxy()
		{
			IWebProxy old = WebRequest.DefaultWebProxy;
			ProxyPeer peer = new ProxyPeer("NO\r\n");
			try
			{
				WebRequest.DefaultWebProxy = peer.Proxy;
				new CheckForNewVersion("1.0.0.0");
				// The constructor alone starts the request; the test waits up to 5 seconds for the
				// peer.
				Assert.True(peer.Done.WaitOne(5000));
				// Through a proxy the request line carries the full URL, so it shows the host, the
				// path and the version passed to the constructor.
				Assert.Equal("GET http://www.updates.example/newversion.aspx?version=1.0.0.0 HTTP/1.1", peer.RequestLine);
			}
			finally
			{
				WebRequest.DefaultWebProxy = old;
			}
		}

		[Fact]
		public void ServerAnswerIsReadWholeAndTrimmedAndAnEmptyOneAsEmptyText()
		{
			IWebProxy old = WebRequest.DefaultWebProxy;
			ProxyPeer peer = new ProxyPeer("YES 1.12.345.6789\r\n");
			try
			{
				WebRequest.DefaultWebProxy = peer.Proxy;
				// The trailing CRLF of the body is trimmed from the answer.
				string s = new CheckForNewVersion("").GetDataFromServer("http://www.updates.example/newversion.aspx?version=1.0.0.0");
				Assert.Equal("YES 1.12.345.6789", s);

				// An empty body is read as empty text.
				WebRequest.DefaultWebProxy = new ProxyPeer("").Proxy;
				Assert.Equal("", new CheckForNewVersion("").GetDataFromServer("http://www.updates.example/newversion.aspx?version=1.0.0.0"));
			}
			finally
			{
				WebRequest.DefaultWebProxy = old;
			}
		}

		private int completed;

		private void bot_OnComplete(object sender, BotEventArgs e)
		{
			completed++;
		}

		[Fact]
		public void BotAdLinesGiveSlotsAndPacks()
		{
			BotHandler bot = new BotHandler("Bot", "bot", "host", "net");
			bot.OnComplete += new BotEventHandler(bot_OnComplete);

			bot.AnalyzeMessage("** 2 packs **  1 of 3 slots open, Record: 45.2kB/s");
			bot.AnalyzeMessage("#1   5x [700M] First.File.avi ");
			// The repeated pack line still leaves only two packs in PackList.
			bot.AnalyzeMessage("#1   5x [700M] First.File.avi ");
			bot.AnalyzeMessage("#2  12x [1.2G] Second.File.mkv ");
			Assert.Equal(0, completed);
			// OnComplete fires only at this closing line; the header before it gave 1 of 3 slots
			// and 2 packs, and PackNumber keeps its '#'.
			bot.AnalyzeMessage("** Brought to you by Bot");

			Assert.Equal("1", bot.FreeSlots);
			Assert.Equal("3", bot.TotalSlots);
			Assert.Equal("2", bot.ServedPacks);
			Assert.Equal(2, bot.PackList.Count);
			Assert.Equal("#2", ((Packs)bot.PackList[1]).PackNumber);
			Assert.Equal(1, completed);
		}
	}
}
