/*
 * Checks SearchManager against a fresh copy of the packet database and against packs handed to it
 * while a search runs, checks FilterManager's saved rules, and then checks both through the main
 * window. Results arrive through OnItemFound, possibly on another thread. Found therefore collects
 * titles in a synchronized list and waits for a count plus a short quiet spell, while the window
 * tests pump messages until rows or queued transfers appear. The asserts show the numeric size
 * bounds read as megabytes: 700M passes 100 to 1000, while 10M, 50M and 2G fail.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Spider;
using Spider.Components;
using XDCCHandler;
using DownloadHandler;
using Xunit;

namespace Spider.Tests
{
	/// <summary>
	/// Search over the packet database and live packs, and the auto-download filter.
	/// </summary>
	public class SearchFilterTests
	{
		#region Helpers
		private static DatabaseManager NewDatabase()
		{
			// The database is copied before the manager is built, so each test starts from the
			// same file.
			WorkFolder.CopyDatabase();
			return new DatabaseManager();
		}

		private static PacketInfo Packet(string title, string size, string network)
		{
			return new PacketInfo(title, size, "1", "0", "Bot", "", network, "", "", "");
		}

		/// <summary>
		/// Collects the titles found; waits until count titles came, then a little for extra ones.
		/// </summary>
		private class Found
		{
			public ArrayList Titles = ArrayList.Synchronized(new ArrayList());

			public void OnItemFound(PacketInfo packet)
			{
				Titles.Add(packet.strTitle);
			}

			/// <summary>
			/// Waits up to five seconds for count titles, then 300 ms more so unwanted extra
			/// results can show up. It returns a sorted copy, so arrival order does not matter.
			/// </summary>
			public ArrayList Wait(int count)
			{
				DateTime end = DateTime.Now.AddSeconds(5);
				while(Titles.Count < count && DateTime.Now < end)
					Thread.Sleep(20);
				Thread.Sleep(300);
				ArrayList ret = new ArrayList(Titles);
				ret.Sort();
				return ret;
			}
		}

		/// <summary>
		/// The pack is added to its own bot's list, and the bot's FreeSlots string is set as given.
		/// </summary>
		private static Pack NewPack(string title, string size, string network, string freeslots)
		{
			XDCCBot bot = new XDCCBot("Bot", network);
			bot.FreeSlots = freeslots;
			Pack pack = new Pack("1", "0", size, title, bot);
			bot.Packs.Add(pack);
			return pack;
		}
		#endregion

		[Fact]
		public void StoredSearchNeedsEveryWordAndHonoursSizeAndNetwork()
		{
			using(new WorkFolder())
			{
				DatabaseManager dbm = NewDatabase();
				// Only the first packet meets every rule. The Show has no "movie", the sample is
				// below 100M, the mkv is above 1000M and the dvd is on NetB.
				dbm.AnalyzePacket(Packet("Big.Movie.avi", "700M", "NetA"));
				dbm.AnalyzePacket(Packet("Big.Show.avi", "700M", "NetA"));
				dbm.AnalyzePacket(Packet("Big.Movie.sample", "10M", "NetA"));
				dbm.AnalyzePacket(Packet("Big.Movie.mkv", "2G", "NetA"));
				dbm.AnalyzePacket(Packet("Big.Movie.dvd", "700M", "NetB"));

				SearchManager search = new SearchManager();
				search.dbm = dbm;
				Found found = new Found();
				search.OnItemFound += new SearchManager.ItemFoundEventHandler(found.OnItemFound);
				search.MinSize = 100;
				search.MaxSize = 1000;
				search.SearchNetowrk = "NetA";
				// Words match in any case and any order.
				search.StartSearch("movie BIG");

				Assert.Equal(new object[] {"Big.Movie.avi"}, found.Wait(1).ToArray());
			}
		}

		[Fact]
		public void LivePacksAreReportedWhileTheSearchRuns()
		{
			using(new WorkFolder())
			{
				SearchManager search = new SearchManager();
				search.dbm = NewDatabase();
				Found found = new Found();
				search.OnItemFound += new SearchManager.ItemFoundEventHandler(found.OnItemFound);
				search.StartSearch("movie");
				// With no stored packets nothing is found; the 300 ms give the search time to
				// start before live packs come in.
				found.Wait(0);

				search.AnalyzePacket(Packet("Movie.One", "700M", "NetA"));
				search.AnalyzePacket(Packet("Movie.Two", "1G", "NetB"));
				search.AnalyzePacket(Packet("Show.Three", "700M", "NetA"));
				// With no network set, NetB passes; Show.Three lacks the word.
				Assert.Equal(new object[] {"Movie.One", "Movie.Two"}, found.Wait(2).ToArray());

				search.StopSearch();
				search.AnalyzePacket(Packet("Movie.Four", "700M", "NetA"));
				// After StopSearch no live pack is reported, so the count stays 2 through the full
				// five-second wait.
				Assert.Equal(2, found.Wait(3).Count);
			}
		}

		private SearchManager restarted;

		/// <summary>Stops the search at its first result and starts another, as Stop then Search do.</summary>
		private void RestartOnFirstResult(PacketInfo packet)
		{
			SearchManager search = restarted;
			restarted = null;
			if(search == null)
				return;
			search.StopSearch();
			search.StartSearch("movie");
		}

		[Fact]
		public void SearchStartedAgainGetsNoMoreResultsOfTheOldOne()
		{
			using(new WorkFolder())
			{
				DatabaseManager dbm = NewDatabase();
				dbm.AnalyzePacket(Packet("Big.Movie.avi", "700M", "NetA"));
				dbm.AnalyzePacket(Packet("Big.Movie.mkv", "700M", "NetA"));
				dbm.AnalyzePacket(Packet("Big.Show.avi", "700M", "NetA"));

				SearchManager search = new SearchManager();
				search.dbm = dbm;
				Found found = new Found();
				restarted = search;
				// Registered before Found's handler, so the first result is still recorded after
				// the restart.
				search.OnItemFound += new SearchManager.ItemFoundEventHandler(RestartOnFirstResult);
				search.OnItemFound += new SearchManager.ItemFoundEventHandler(found.OnItemFound);
				search.StartSearch("big");

				// The old "big" search gives Big.Movie.avi once, and the new "movie" search gives
				// it again with the mkv. Big.Show.avi, found only by the old search, must never
				// appear.
				Assert.Equal(new object[] {"Big.Movie.avi", "Big.Movie.avi", "Big.Movie.mkv"}, found.Wait(3).ToArray());
			}
		}

		[Fact]
		public void SavedFilterTakesWordsExclusionsNetworksAndSizes()
		{
			using(new WorkFolder())
			{
				DatabaseManager dbm = NewDatabase();
				// One manager saves the filter and a new one loads it. "-cam" excludes a title
				// with CAM in any case.
				FilterManager first = new FilterManager(new XDCCBotCollection(), dbm);
				first.Filter.FilterWords = new string[] {"movie", "-cam"};
				first.Filter.FilterNetworks = new string[] {"NetA"};
				first.Filter.MinSize = 100;
				first.Filter.MaxSize = 1000;
				first.SaveFilter();

				FilterManager filter = new FilterManager(new XDCCBotCollection(), dbm);
				Assert.True(filter.AnalizePacket(NewPack("Big.Movie.dvd", "700M", "NetA", "2")));
				Assert.False(filter.AnalizePacket(NewPack("Big.Movie.CAM", "700M", "NetA", "2")));
				Assert.False(filter.AnalizePacket(NewPack("Big.Show.dvd", "700M", "NetA", "2")));
				Assert.False(filter.AnalizePacket(NewPack("Big.Movie.dvd", "700M", "NetB", "2")));
				Assert.False(filter.AnalizePacket(NewPack("Big.Movie.dvd", "50M", "NetA", "2")));
				Assert.False(filter.AnalizePacket(NewPack("Big.Movie.dvd", "2G", "NetA", "2")));
			}
		}

		[Fact]
		public void FilterSaveReportsAFileItCannotWrite()
		{
			using(new WorkFolder())
			{
				// A folder in the file's place: the file cannot be created, as when it is locked.
				Directory.CreateDirectory(@"Data\Filter.xml");
				// A null database is enough here, since the test only saves.
				Assert.False(new FilterManager(new XDCCBotCollection(), null).SaveFilter());
			}
		}

		[Fact]
		public void FilterRefusesDownloadedPacketsAndBusyBotsWhenTold()
		{
			using(new WorkFolder())
			{
				DatabaseManager dbm = NewDatabase();
				dbm.AddDownloadedPacket("Got.It.avi", "Got.It.avi", 1024, "Bot", "10 KB/s");
				FilterManager filter = new FilterManager(new XDCCBotCollection(), dbm);
				Pack downloaded = NewPack("Got.It.avi", "700M", "NetA", "2");
				Pack busy = NewPack("New.One.avi", "700M", "NetA", "0");

				// The default filter takes both packs; only with the two flags on are the stored
				// title and the bot with "0" free slots refused.
				Assert.True(filter.AnalizePacket(downloaded));
				Assert.True(filter.AnalizePacket(busy));
				filter.Filter.DownloadedAlready = true;
				filter.Filter.BusyPacketServer = true;
				Assert.False(filter.AnalizePacket(downloaded));
				Assert.False(filter.AnalizePacket(busy));
			}
		}

		private ArrayList queued = ArrayList.Synchronized(new ArrayList());

		private void OnQueueAdded(DownloadHandler.Queue queue)
		{
			// Each queued transfer is recorded as "nick #pack title" for comparison.
			queued.Add(queue.Nick + " #" + queue.Pack + " " + queue.Title);
		}

		private static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>
		/// The main window on a new database; the transfers it queues are collected.
		/// </summary>
		private frmMain StartWindow()
		{
			NewDatabase();
			frmMain form = new frmMain();
			// Reading Handle creates the window before anything is invoked on it.
			IntPtr handle = form.Handle;
			((DownloadManager) Field(form, "downloadManager")).QueueAdded += new QueueEventHandler(OnQueueAdded);
			return form;
		}

		[Fact]
		public void WindowQueuesAdvertisedAndRefilteredPacksOnlyWhenTheActiveFilterTakesThem()
		{
			using(new WorkFolder())
			{
				frmMain form = StartWindow();
				try
				{
					FilterManager filter = (FilterManager) Field(form, "filterManager");
					XDCCBotManager bots = (XDCCBotManager) Field(form, "xdccBotManager");

					filter.Filter.IsActive = false;
					bots.ProcessXDCCAdMessage("TestBot", "Local", "** 3 packs **  4 of 4 slots open");
					bots.ProcessXDCCAdMessage("TestBot", "Local", "#1  0x [700M] Big.Movie.avi");
					Assert.Equal(0, queued.Count);

					filter.Filter.FilterWords = new string[] {"movie"};
					filter.Filter.IsActive = true;
					bots.ProcessXDCCAdMessage("TestBot", "Local", "#2  0x [700M] Big.Movie.mkv");
					bots.ProcessXDCCAdMessage("TestBot", "Local", "#3  0x [700M] Big.Show.mkv");
					// With the filter off, pack #1 was not queued. Once it is on, #2 matches and
					// #3 lacks the word.
					Assert.Equal(new object[] {"TestBot #2 Big.Movie.mkv"}, queued.ToArray());

					// Refilter raises the listed packs on its own thread; the window queues them.
					filter.Refilter();
					DateTime end = DateTime.Now.AddSeconds(5);
					while(queued.Count < 2 && DateTime.Now < end)
						Application.DoEvents();
					end = DateTime.Now.AddMilliseconds(300);
					while(DateTime.Now < end)
						Application.DoEvents();
					// Refilter queues #1, which the inactive filter skipped, and does not queue #2
					// a second time; the 300 ms spell lets a wrong extra entry show up.
					Assert.Equal(new object[] {"TestBot #2 Big.Movie.mkv", "TestBot #1 Big.Movie.avi"}, queued.ToArray());
				}
				finally { form.Dispose(); }
			}
		}

		/// <summary>
		/// The search's rows, sorted: the title, and " now" for a pack listed as it was advertised.
		/// </summary>
		private static ArrayList Rows(ListView results, int count)
		{
			DateTime end = DateTime.Now.AddSeconds(5);
			while(results.Items.Count < count && DateTime.Now < end)
				Application.DoEvents();
			end = DateTime.Now.AddMilliseconds(300);
			while(DateTime.Now < end)
				Application.DoEvents();
			ArrayList rows = new ArrayList();
			foreach(ListViewItem item in results.Items)
				rows.Add(item.Text + (item.SubItems[6].Text == "now" ? " now" : ""));
			rows.Sort();
			return rows;
		}

		[Fact]
		public void WindowSearchAndFilterReadDecimalSizesAndListAStoredPackOnce()
		{
			using(new WorkFolder())
			{
				frmMain form = StartWindow();
				try
				{
					FilterManager filter = (FilterManager) Field(form, "filterManager");
					XDCCBotManager bots = (XDCCBotManager) Field(form, "xdccBotManager");
					ListView results = (ListView) Field(form, "lvSearchResults");
					((DatabaseManager) Field(form, "dbm")).AnalyzePacket(new PacketInfo("alpha-linux.iso", "3.0M", "1", "0", "TestBot", "", "Local", null, null, null));
					filter.Filter.FilterWords = new string[] {"linux"};
					filter.Filter.MinSize = 2;
					filter.Filter.MaxSize = 3;

					((TextBox) Field(form, "txtSearch")).Text = "linux";
					((NumericUpDown) Field(form, "nudSearchMinSize")).Value = 2;
					((NumericUpDown) Field(form, "nudSearchMaxSize")).Value = 3;
					// Invoked by reflection with the values set in the fields above, as a click on
					// the search button would.
					form.GetType().GetMethod("btnSearch_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] {null, EventArgs.Empty});
					Assert.Equal(new object[] {"alpha-linux.iso"}, Rows(results, 1).ToArray());

					// The stored pack comes again in the bot's ad; the others are new.
					bots.ProcessXDCCAdMessage("TestBot", "Local", "** 4 packs **  4 of 4 slots open");
					bots.ProcessXDCCAdMessage("TestBot", "Local", "#1  0x [3.0M] alpha-linux.iso");
					bots.ProcessXDCCAdMessage("TestBot", "Local", "#2  0x [2.5M] beta-linux.iso");
					bots.ProcessXDCCAdMessage("TestBot", "Local", "#3  0x [3.5M] delta-linux.iso");
					bots.ProcessXDCCAdMessage("TestBot", "Local", "#4  0x [1.5M] gamma-linux.iso");
					// Alpha, both stored and advertised, is listed once and not as "now". Beta is
					// new and listed as "now", while 3.5M and 1.5M fall outside 2 to 3. The filter
					// queues alpha and beta.
					Assert.Equal(new object[] {"alpha-linux.iso", "beta-linux.iso now"}, Rows(results, 2).ToArray());
					Assert.Equal(new object[] {"TestBot #1 alpha-linux.iso", "TestBot #2 beta-linux.iso"}, queued.ToArray());
				}
				finally { form.Dispose(); }
			}
		}
	}
}
