/*
 * Checks FServeManager and FServeBrowser. FServeManager parses three forms of file-server ad into
 * triggers, send and queue counts, notes and messages, and counts a server online only while it is
 * in its private collection. FServeBrowser talks to a ChatPeer on a loopback socket: it lists
 * folders, changes folder, shows a kept root listing again, queues a file and returns to its
 * folder in a new session. Each browser test runs the peer's Serve on a background thread. The
 * browser's events go into synchronized queues and set an AutoResetEvent, and Next waits on that
 * pair for at most five seconds. The peer's Commands list records every line the browser sent, so
 * the tests can assert both what was sent and its order.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using FserveHandler;

namespace Spider.Tests
{
	public class FServeTests
	{
		/// <summary>
		/// The three ads differ in their brackets, in the label of the free text (Note or Message)
		/// and in how several triggers are joined (" &amp; " or " - "). The asserts pin the fields
		/// each form must yield.
		/// </summary>
		[Fact]
		public void EachAdFormatParsesIntoTriggersSendsAndQueues()
		{
			FServeManager fsm = new FServeManager();
			ArrayList created = new ArrayList();
			fsm.OnFServeCreate += delegate(FServe fs) { created.Add(fs); };

			string[] ads = new string[] {
				"[Fserve Active] - Trigger:[/ctcp Stash films & /ctcp Stash music] - Users:[0/5] - Sends:[1/2] - Queues:[3/10] - Note:[Old films]",
				"(FServe Online) Trigger:(/ctcp Disk docs) Sends:(2/2) Queues:(0/5) Message:(Welcome)",
				"File Server Online Triggers:( !music - !films ) Sends:( 0/1 ) Queues:( 0/4 ) Note:( Ask for more )" };
			foreach(string ad in ads)
				Assert.True(FServeManager.IsFServeMessage(ad));
			// A pack bot's ad line must not pass as a file-server ad.
			Assert.False(FServeManager.IsFServeMessage("** 3 packs ** 1 of 1 slot open, Record: 20kB/s"));

			fsm.ProcessFServeAdMessage("Stash", "#a", "Net", ads[0]);
			fsm.ProcessFServeAdMessage("Disk", "#b", "Net", ads[1]);
			fsm.ProcessFServeAdMessage("Chan", "#c", "Net", ads[2]);
			// Three nicks and three ads, so the create handler must have run once per ad.
			Assert.Equal(3, created.Count);

			FServe f = (FServe)created[0];
			Assert.Equal(new string[] { "/ctcp Stash films", "/ctcp Stash music" }, f.Triggers);
			// "Sends:[1/2]" gives 1 current of 2 total and "Queues:[3/10]" gives 3 of 10. The four
			// are compared as one array, so a failure shows all of them.
			Assert.Equal(new int[] { 1, 2, 3, 10 }, new int[] { f.CurrSends, f.TotalSends, f.CurrQueues, f.TotalQueues });
			Assert.Equal("Old films", f.Note);
			Assert.Equal("#a", f.Channels[0]);

			f = (FServe)created[1];
			Assert.Equal(new string[] { "/ctcp Disk docs" }, f.Triggers);
			Assert.Equal(new int[] { 2, 2, 0, 5 }, new int[] { f.CurrSends, f.TotalSends, f.CurrQueues, f.TotalQueues });
			Assert.Equal("Welcome", f.MOTD);
			// The second ad carries no Note: Note is expected to be the empty string, not null,
			// and its Message text goes to MOTD.
			Assert.Equal("", f.Note);
			// Sends at 2 of 2 means every send slot is taken, and the server is expected not to be
			// available.
			Assert.False(f.IsAvailable);

			f = (FServe)created[2];
			Assert.Equal(new string[] { "!music", "!films" }, f.Triggers);
			Assert.Equal(new int[] { 0, 1, 0, 4 }, new int[] { f.CurrSends, f.TotalSends, f.CurrQueues, f.TotalQueues });
			Assert.Equal("Ask for more", f.Note);
		}

		[Fact]
		public void AdCutBeforeItsTriggerEndIsTakenAndARemovedServerIsNoLongerCountedOnline()
		{
			FServeManager fsm = new FServeManager();
			ArrayList created = new ArrayList();
			fsm.OnFServeCreate += delegate(FServe fs) { created.Add(fs); };
			// The trigger is the last field and its closing ")" is missing, as in a cut line. The
			// parse must still take the rest of the line as the trigger.
			fsm.ProcessFServeAdMessage("Disk", "#b", "Net", "(FServe Online) Sends:(1/3) Queues:(0/5) Trigger:(/ctcp Disk docs");
			Assert.Equal(new string[] { "/ctcp Disk docs" }, ((FServe)created[0]).Triggers);
			Assert.Equal(1, fsm.GetTotalOnlineFServes());

			// The collection is private and is reached by reflection, so the server can be removed
			// directly; the online count must then drop to 0.
			FServeCollection fserves = (FServeCollection)typeof(FServeManager).GetField("fserves", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fsm);
			fserves.Remove((FServe)created[0]);
			Assert.Equal(0, fsm.GetTotalOnlineFServes());
		}

		/// <summary>
		/// A file server's chat end: answers dir, cd and get from a small fixed tree, line by line
		/// (the root listing in two pages when Paged), and keeps the commands it got.
		/// </summary>
		private class ChatPeer
		{
			/// <summary>
			/// Port 0 lets the system choose a free port; the tests read it from LocalEndpoint
			/// after Start.
			/// </summary>
			public TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
			/// <summary>
			/// Synchronized because Serve adds to it on its own thread while the test reads and
			/// clears it.
			/// </summary>
			public ArrayList Commands = ArrayList.Synchronized(new ArrayList());
			public string Greeting = "Welcome\n";
			/// <summary>
			/// Milliseconds slept before the greeting, so the browser can act before the server has
			/// named its folder.
			/// </summary>
			public int Wait;
			public bool Paged;
			/// <summary>
			/// Current folder name, "" for the root; "cd X" sets it and "cd .." clears it.
			/// </summary>
			private string strDir = "";

			/// <summary>
			/// Accepts one client, greets with Greeting and the root prompt "[\]", then answers
			/// each line until "quit" or the end of the stream. Any exception, such as the
			/// five-second read timeout or the socket closed by the test, ends Serve quietly, so
			/// the thread can be joined.
			/// </summary>
			public void Serve()
			{
				try
				{
					using(TcpClient client = Listener.AcceptTcpClient())
					{
						NetworkStream ns = client.GetStream();
						// Without the timeout, a browser that stops sending would keep this thread
						// in ReadLine.
						ns.ReadTimeout = 5000;
						StreamReader reader = new StreamReader(ns);
						Thread.Sleep(Wait);
						Say(ns, Greeting + "[\\]\n");
						string line;
						while((line = reader.ReadLine()) != null)
						{
							// "quit" ends the session without being recorded.
							if(line == "quit")
								break;
							Commands.Add(line);
							// The Paged check must come before the plain root-listing branch. Its
							// first page ends at the "'C' for more" prompt, and only the browser's
							// "c" brings the rest.
							if(line == "dir" && strDir == "" && Paged)
								Say(ns, "[\\*.*]\nDocs\n['C' for more, 'S' to stop]\n");
							else if(line == "c")
								Say(ns, "Movies\nreadme.txt  6 b\nEnd of list.\n");
							else if(line == "dir" && strDir == "")
								Say(ns, "[\\*.*]\nDocs\nMovies\nreadme.txt  6 b\nEnd of list.\n");
							else if(line == "dir")
								Say(ns, "[\\" + strDir + "\\*.*]\nclip.bin  292 kb\nEnd of list.\n");
							else if(line == "cd ..")
							{
								strDir = "";
								Say(ns, "[\\]\n");
							}
							else if(line.StartsWith("cd "))
							{
								// "cd Movies" sets "Movies" and answers "[\Movies]", the prompt
								// the browser reads its folder from.
								strDir = line.Substring(3);
								Say(ns, "[\\" + strDir + "]\n");
							}
							else if(line.StartsWith("get "))
								Say(ns, "Queuing " + line.Substring(4) + ". It has been placed in queue slot #2, it will send later.\n");
						}
					}
				}
				catch(Exception)
				{
				}
			}

			private void Say(NetworkStream ns, string text)
			{
				// ASCII bytes are written straight to the socket, with no writer or buffer that
				// would need flushing.
				byte[] data = Encoding.ASCII.GetBytes(text);
				ns.Write(data, 0, data.Length);
			}
		}

		[Fact]
		public void BrowserListsEntersFolderGoesToRootAsksForFileAndGoesBackToItsFolderInANewSession()
		{
			using(new WorkFolder())
			{
				ChatPeer peer = new ChatPeer();
				peer.Listener.Start();
				Thread thread = new Thread(new ThreadStart(peer.Serve));
				thread.IsBackground = true;
				thread.Start();

				Queue listings = Queue.Synchronized(new Queue());
				Queue queued = Queue.Synchronized(new Queue());
				AutoResetEvent arrived = new AutoResetEvent(false);
				// The browser connects to the port the system gave the peer's listener.
				FServeBrowser browser = new FServeBrowser("127.0.0.1", ((IPEndPoint)peer.Listener.LocalEndpoint).Port, "Stash", "Net");
				browser.OnDirectoryListingComplete += delegate(object s, FServeBrowser.FServeBrowserDirectoryEventArgs e) { listings.Enqueue(e); arrived.Set(); };
				browser.OnRemotelyQueued += delegate(object s, FServeBrowser.FServeRemotelyQueuedEventArgs e) { queued.Enqueue(e); arrived.Set(); };
				try
				{
					// Connect alone must lead the browser to send "dir", so the first listing is
					// the root.
					browser.Connect();
					FServeBrowser.FServeBrowserDirectoryEventArgs root = (FServeBrowser.FServeBrowserDirectoryEventArgs)Next(listings, arrived);
					Assert.Equal("\\", root.Directory);
					Assert.Equal(2, root.Folders.Length);
					Assert.Equal("Movies", root.Folders[1].strFolderName);
					Assert.Single(root.Files);
					Assert.Equal("readme.txt", root.Files[0].strFileName);
					// The server sends "6 b"; the browser is expected to give it as "6 B".
					Assert.Equal("6 B", root.Files[0].strFileSize);

					browser.GoToDirectory("\\Movies");
					FServeBrowser.FServeBrowserDirectoryEventArgs movies = (FServeBrowser.FServeBrowserDirectoryEventArgs)Next(listings, arrived);
					// The folder is asked for as "\Movies" and reported in upper case, while the
					// command sent keeps "Movies".
					Assert.Equal("\\MOVIES", movies.Directory);
					Assert.Empty(movies.Folders);
					Assert.Equal("clip.bin", movies.Files[0].strFileName);

					// the root comes back from the listing kept earlier, without another "dir"
					browser.GoToRoot();
					FServeBrowser.FServeBrowserDirectoryEventArgs back = (FServeBrowser.FServeBrowserDirectoryEventArgs)Next(listings, arrived);
					Assert.Equal("\\", back.Directory);
					Assert.Equal("readme.txt", back.Files[0].strFileName);

					browser.GetFile(browser.CurrentDirectory, "readme.txt");
					FServeBrowser.FServeRemotelyQueuedEventArgs q = (FServeBrowser.FServeRemotelyQueuedEventArgs)Next(queued, arrived);
					Assert.Equal("readme.txt", q.File);
					Assert.Equal(2, q.Slot);
					// The command list shows that GoToRoot sent "cd .." without a second "dir".
					// GetFile in the folder already current sent only "get", and the slot number
					// came from "queue slot #2".
					Assert.Equal(new object[] { "dir", "cd Movies", "dir", "cd ..", "get readme.txt" }, peer.Commands.ToArray());

					// The session ends in a folder; the server's next chat starts at its root, and
					// the browser goes back to the folder it shows.
					browser.GoToDirectory("\\Movies");
					// Waits for the Movies listing, so the browser is in that folder when the
					// session closes.
					Next(listings, arrived);
					browser.Close();
					// Serve must have ended before it runs again on the same listener for the
					// second chat.
					thread.Join(5000);
					thread = new Thread(new ThreadStart(peer.Serve));
					thread.IsBackground = true;
					thread.Start();
					// Cleared so only the second session's commands are compared.
					peer.Commands.Clear();
					browser.Connect("127.0.0.1", ((IPEndPoint)peer.Listener.LocalEndpoint).Port);
					Assert.Equal("\\MOVIES", ((FServeBrowser.FServeBrowserDirectoryEventArgs)Next(listings, arrived)).Directory);
					// In the new session the browser sends only "cd MOVIES", in the case it keeps
					// the folder name in, and its listing arrives without a "dir".
					Assert.Equal(new object[] { "cd MOVIES" }, peer.Commands.ToArray());
				}
				finally
				{
					// Runs even after a failed assert; on success Close has already run once. Join
					// is bounded, and Stop frees the port.
					browser.Close();
					thread.Join(5000);
					peer.Listener.Stop();
				}
			}
		}

		[Fact]
		public void BrowserListsAPagedListingPastServerLinesThatOnlyLookLikeQueueOrListingLines()
		{
			using(new WorkFolder())
			{
				ChatPeer peer = new ChatPeer();
				// The greeting's lines contain "Queues" and "End of", words that look like a queue
				// reply or the end of a listing; the browser must not take them as either.
				peer.Greeting = "Welcome. Queues are served in slot order.\nEnd of welcome.\n";
				peer.Paged = true;
				peer.Listener.Start();
				Thread thread = new Thread(new ThreadStart(peer.Serve));
				thread.IsBackground = true;
				thread.Start();

				Queue listings = Queue.Synchronized(new Queue());
				AutoResetEvent arrived = new AutoResetEvent(false);
				FServeBrowser browser = new FServeBrowser("127.0.0.1", ((IPEndPoint)peer.Listener.LocalEndpoint).Port, "Stash", "Net");
				browser.OnDirectoryListingComplete += delegate(object s, FServeBrowser.FServeBrowserDirectoryEventArgs e) { listings.Enqueue(e); arrived.Set(); };
				try
				{
					browser.Connect();
					FServeBrowser.FServeBrowserDirectoryEventArgs root = (FServeBrowser.FServeBrowserDirectoryEventArgs)Next(listings, arrived);
					Assert.Equal(2, root.Folders.Length);
					Assert.Equal("Movies", root.Folders[1].strFolderName);
					Assert.Equal("readme.txt", root.Files[0].strFileName);
					// The browser answered the page prompt with "c" and sent nothing more.
					Assert.Equal(new object[] { "dir", "c" }, peer.Commands.ToArray());
				}
				finally
				{
					browser.Close();
					thread.Join(5000);
					peer.Listener.Stop();
				}
			}
		}

		[Fact]
		public void BrowserAskedForAFileBeforeTheServerSaysWhereItIsGoesToItsFolderFirst()
		{
			using(new WorkFolder())
			{
				ChatPeer peer = new ChatPeer();
				// The greeting comes 500 ms after the connection, so GetFile is called before the
				// browser has heard the root prompt.
				peer.Wait = 500;
				peer.Listener.Start();
				Thread thread = new Thread(new ThreadStart(peer.Serve));
				thread.IsBackground = true;
				thread.Start();

				Queue queued = Queue.Synchronized(new Queue());
				AutoResetEvent arrived = new AutoResetEvent(false);
				FServeBrowser browser = new FServeBrowser("127.0.0.1", ((IPEndPoint)peer.Listener.LocalEndpoint).Port, "Stash", "Net");
				browser.OnRemotelyQueued += delegate(object s, FServeBrowser.FServeRemotelyQueuedEventArgs e) { queued.Enqueue(e); arrived.Set(); };
				try
				{
					browser.Connect();
					// Waits at most five seconds for IsConnected; it is true before the delayed
					// greeting arrives.
					DateTime until = DateTime.Now.AddSeconds(5);
					while(!browser.IsConnected && DateTime.Now < until)
						Thread.Sleep(20);
					browser.GetFile("\\Movies", "clip.bin");
					Assert.Equal("clip.bin", ((FServeBrowser.FServeRemotelyQueuedEventArgs)Next(queued, arrived)).File);
					// Only the first two commands are compared, since the browser may send more
					// after the get.
					Assert.Equal(new object[] { "cd Movies", "get clip.bin" }, peer.Commands.GetRange(0, 2).ToArray());
				}
				finally
				{
					browser.Close();
					thread.Join(5000);
					peer.Listener.Stop();
				}
			}
		}

		/// <summary>
		/// Polls the queue and fails after five seconds. WaitOne(200) wakes on Set or after 200 ms,
		/// so an item enqueued before the wait, or two items behind one Set, are still taken in
		/// turn, oldest first.
		/// </summary>
		private static object Next(Queue queue, AutoResetEvent arrived)
		{
			DateTime until = DateTime.Now.AddSeconds(5);
			while(queue.Count == 0)
			{
				Assert.True(DateTime.Now < until, "nothing arrived from the browser in time");
				arrived.WaitOne(200);
			}
			return queue.Dequeue();
		}
	}
}
