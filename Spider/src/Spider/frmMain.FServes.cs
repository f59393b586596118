/*
 * Ads and DCC CHAT offers from the network arrive on its socket thread and are marshalled to the
 * UI thread with BeginInvoke before anything here touches a control. FServeManager turns ads into
 * FServe objects and raises create or update events, which add a list row or refresh the row whose
 * Tag is that same FServe. Trigger sends a server's trigger, and the DCC CHAT it answers with
 * opens a FServeBrowserPage tab whose browser is tracked in arrFServeBrowsers by nick and network.
 * Each page relays its browser's events to the UI thread and calls back into frmMain for
 * downloads, remote queues and re-triggering.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using FserveHandler;
using ListViewPlus;
using NetworkHandler;

namespace Spider
{
	/// <summary>
	/// File servers: the FServes page lists each server caught from its ad; a triggered server's
	/// DCC CHAT opens a browser tab of its own, listing folders and files.
	/// </summary>
	public partial class frmMain
	{
		#region FServes Vars
		/// <summary>
		/// Raises OnFServeCreate for a server it has not seen and OnFServeUpdate for later ads of a
		/// known one.
		/// </summary>
		private FServeManager fserveManager;
		private System.Windows.Forms.Panel pnlFServes;
		private ListViewPlus.ListViewEx lvFServes;
		private System.Windows.Forms.Panel pnlFServesBar;
		private System.Windows.Forms.Button btnTriggerFServe;
		/// <summary>
		/// One entry per open browser tab. Entries are added in OpenFServeBrowser, removed in
		/// CloseFServeBrowser and searched by FindFServeBrowser.
		/// </summary>
		private ArrayList arrFServeBrowsers = new ArrayList();
		/// <summary>
		/// These delegates match the target methods' signatures so BeginInvoke can pass their
		/// arguments as an object array, in the same order.
		/// </summary>
		private delegate void FServeInvoker(FServe fserve);
		private delegate void FServeAdInvoker(string nick, string channel, string network, string ad);
		private delegate void FServeChatInvoker(string ip, int port, string nick, string network, string trigger);
		#endregion

		#region FServes page
		private void InitializeFServes()
		{
			fserveManager = new FServeManager();
			fserveManager.OnFServeCreate += new FServeManager.FServeManagerEventHandler(fserveManager_OnFServeCreate);
			fserveManager.OnFServeUpdate += new FServeManager.FServeManagerEventHandler(fserveManager_OnFServeUpdate);
			// networkManager must already exist when this runs, since its events are subscribed
			// here.
			networkManager.OnFServeAdReceived += new Network.NetworkFServeAdMessageReceivedHandler(networkManager_OnFServeAdReceived);
			networkManager.OnDCCFServeChatMessage += new Network.NetworkFServeChatMessageEventHandler(networkManager_OnDCCFServeChatMessage);

			this.pnlFServes = new System.Windows.Forms.Panel();
			this.lvFServes = new ListViewPlus.ListViewEx();
			this.pnlFServesBar = new System.Windows.Forms.Panel();
			this.btnTriggerFServe = new System.Windows.Forms.Button();
			// 
			// lvFServes
			// 
			this.lvFServes.Columns.Add("Nick", 110, HorizontalAlignment.Left);
			// Column order fixes the sub-item indexes UpdateFServeItem reads: 0 nick, 1 network, 2
			// channels, 3 trigger, 4 sends, 5 queues, 6 note.
			this.lvFServes.Columns.Add("Network", 90, HorizontalAlignment.Left);
			this.lvFServes.Columns.Add("Channels", 110, HorizontalAlignment.Left);
			this.lvFServes.Columns.Add("Trigger", 160, HorizontalAlignment.Left);
			this.lvFServes.Columns.Add("Sends", 60, HorizontalAlignment.Left);
			this.lvFServes.Columns.Add("Queues", 60, HorizontalAlignment.Left);
			this.lvFServes.Columns.Add("Note", 180, HorizontalAlignment.Left);
			this.lvFServes.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvFServes.FullRowSelect = true;
			this.lvFServes.HideSelection = false;
			this.lvFServes.MultiSelect = false;
			this.lvFServes.Name = "lvFServes";
			this.lvFServes.View = System.Windows.Forms.View.Details;
			this.lvFServes.DoubleClick += new System.EventHandler(this.lvFServes_DoubleClick);
			// 
			// btnTriggerFServe
			// 
			this.btnTriggerFServe.Location = new System.Drawing.Point(4, 4);
			this.btnTriggerFServe.Name = "btnTriggerFServe";
			this.btnTriggerFServe.Size = new System.Drawing.Size(90, 23);
			this.btnTriggerFServe.Text = "Trigger";
			this.btnTriggerFServe.Click += new System.EventHandler(this.btnTriggerFServe_Click);
			// 
			// pnlFServesBar
			// 
			this.pnlFServesBar.Controls.Add(this.btnTriggerFServe);
			this.pnlFServesBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlFServesBar.Height = 31;
			this.pnlFServesBar.Name = "pnlFServesBar";
			// 
			// pnlFServes
			// 
			this.pnlFServes.Controls.Add(this.lvFServes);
			// The fill list is added before the top bar, so the bar is docked first and the list
			// fills only the space below it.
			this.pnlFServes.Controls.Add(this.pnlFServesBar);
			this.pnlFServes.Name = "pnlFServes";

			AddPage("FServes", pnlFServes);
		}

		/// <summary>
		/// A file server's ad in a channel, from the network's socket thread.
		/// </summary>
		private void networkManager_OnFServeAdReceived(object sender, Network.FServeAdReceivedEventArgs e)
		{
			// BeginInvoke returns at once, so the socket thread does not wait for the UI.
			this.BeginInvoke(new FServeAdInvoker(ProcessFServeAd), new object[] {e.Nick, e.Channel, e.Network, e.FServeAd});
		}

		private void ProcessFServeAd(string nick, string channel, string network, string ad)
		{
			// The setting is read on the UI thread when the ad is processed, so ads are still
			// marshalled but dropped while listening is off.
			if(settingsManager.Settings.ListenForFileServerAdvertisements)
				fserveManager.ProcessFServeAdMessage(nick, channel, network, ad);
		}

		/// <summary>
		/// The DCC CHAT a triggered server offers opens its browser.
		/// </summary>
		private void networkManager_OnDCCFServeChatMessage(object sender, Network.FServeChatMessageEventArgs e)
		{
			this.BeginInvoke(new FServeChatInvoker(OpenFServeBrowser), new object[] {e.IP, e.Port, e.Nick, e.Network, e.Trigger});
		}

		/// <summary>
		/// Arrives on the network's socket thread: the row is added on the UI thread.
		/// </summary>
		private void fserveManager_OnFServeCreate(FServe fs)
		{
			// The check lets the same handler work whether the manager raises the event on the
			// socket thread or on the UI thread.
			if(this.InvokeRequired)
				this.BeginInvoke(new FServeInvoker(AddFServeItem), new object[] {fs});
			else
				AddFServeItem(fs);
		}

		/// <summary>
		/// A later ad of a known server: its row shows the merged channels and counts.
		/// </summary>
		private void fserveManager_OnFServeUpdate(FServe fs)
		{
			if(this.InvokeRequired)
				this.BeginInvoke(new FServeInvoker(UpdateFServeItem), new object[] {fs});
			else
				UpdateFServeItem(fs);
		}

		private void UpdateFServeItem(FServe fs)
		{
			// Rows are matched by reference to the FServe in Tag, and the loop does not stop at
			// the first match.
			foreach(Item item in lvFServes.Items)
			{
				if(item.Tag == fs)
				{
					// Channels "#a" and "#b" show as "#a #b".
					item.SubItems[2].Text = string.Join(" ", fs.Channels);
					StatusSubItem sends = (StatusSubItem)item.SubItems[4];
					sends.CurrentSends = fs.CurrSends;
					// Two current sends out of five total show as "2/5". The queues column below
					// follows the same pattern.
					sends.Text = fs.CurrSends + "/" + fs.TotalSends;
					StatusSubItem queues = (StatusSubItem)item.SubItems[5];
					queues.CurrentQueues = fs.CurrQueues;
					queues.Text = fs.CurrQueues + "/" + fs.TotalQueues;
				}
			}
		}

		private void AddFServeItem(FServe fs)
		{
			// The ad's message: its note, or the message of a format that has no note
			string note = fs.Note == "" ? fs.MOTD : fs.Note;
			Item item = new Item(fs.Nick);
			item.Tag = fs;
			item.ToolTip = note;
			item.SubItems.Add(fs.Network);
			item.SubItems.Add(string.Join(" ", fs.Channels));
			item.SubItems.Add(fs.DefaultTrigger);
			StatusSubItem sends = new StatusSubItem();
			sends.CurrentSends = fs.CurrSends;
			sends.TotalSends = fs.TotalSends;
			sends.Text = fs.CurrSends + "/" + fs.TotalSends;
			item.SubItems.Add(sends);
			StatusSubItem queues = new StatusSubItem();
			queues.CurrentQueues = fs.CurrQueues;
			queues.TotalQueues = fs.TotalQueues;
			queues.Text = fs.CurrQueues + "/" + fs.TotalQueues;
			item.SubItems.Add(queues);
			item.SubItems.Add(note);
			lvFServes.Items.Add(item);
		}

		private void btnTriggerFServe_Click(object sender, EventArgs e)
		{
			// With MultiSelect off, at most one row is selected. With none selected, nothing
			// happens.
			if(lvFServes.SelectedItems.Count > 0)
				TriggerFServe((FServe)lvFServes.SelectedItems[0].Tag);
		}

		private void lvFServes_DoubleClick(object sender, EventArgs e)
		{
			btnTriggerFServe_Click(sender, e);
		}

		/// <summary>
		/// Sends the server's trigger on its network; the DCC CHAT it answers with opens the browser
		/// (OpenFServeBrowser).
		/// </summary>
		private void TriggerFServe(FServe fs)
		{
			// Only the first channel is passed, so the server must have at least one channel.
			networkManager.TriggerFServe(fs.Network, fs.DefaultTrigger, fs.Nick, fs.Channels[0]);
		}
		#endregion

		#region FServe browser tabs
		/// <summary>
		/// Opens a browser tab on the DCC CHAT a file server offered and connects to it. Call on the
		/// UI thread.
		/// </summary>
		public void OpenFServeBrowser(string ip, int port, string nick, string network, string trigger)
		{
			// The browser whose session closed asked for this chat: it connects again in its own
			// tab and goes back to the folder and files it was asked for, or to the folder it shows.
			FServeBrowser browser = FindFServeBrowser(nick, network);
			// An existing browser is reused only when it is disconnected, and it connects to the
			// newly offered address. Otherwise a new browser and tab are made.
			if(browser != null && !browser.IsConnected)
			{
				browser.Connect(ip, port);
				return;
			}
			browser = new FServeBrowser(ip, port, nick, network);
			// The trigger is kept for GetFServeFile, which passes it with every file request.
			browser.Trigger = trigger;
			// The page is built before Connect, so its handlers are subscribed before the browser
			// can raise any event.
			FServeBrowserPage page = new FServeBrowserPage(this, browser);
			arrFServeBrowsers.Add(browser);
			AddPage(nick, page);
			browser.Connect();
		}

		/// <summary>
		/// The close spot of a browser tab: its session ends, and the tab, its page and the browser
		/// go, so a later Trigger opens a new tab.
		/// </summary>
		private void CloseFServeBrowser(int index)
		{
			// The index must name a tab holding a FServeBrowserPage, or the cast throws.
			FServeBrowser browser = ((FServeBrowserPage)pages[index]).Browser;
			if(browser.IsConnected)
				browser.Close();
			// Once it is removed from the list, FindFServeBrowser no longer returns it, so the
			// next chat offer from that server opens a new tab.
			arrFServeBrowsers.Remove(browser);
			RemovePage(index);
		}

		/// <summary>
		/// The open browser of a file server, or null.
		/// </summary>
		private FServeBrowser FindFServeBrowser(string nick, string network)
		{
			foreach(FServeBrowser browser in arrFServeBrowsers)
			{
				// Returns the first browser whose nick and network both match.
				if(browser.Nick == nick && browser.Network == network)
					return browser;
			}
			return null;
		}

		/// <summary>
		/// Asks the server for a file of the folder shown.
		/// </summary>
		private void GetFServeFile(FServeBrowser browser, string directory, FServeBrowser.FServeFile file)
		{
			// The file name is passed twice, with 0 as the number, the folder shown, the listed
			// size string, the stored trigger and the FSERVE server type.
			downloadManager.ProcessFileRequest(browser.Nick, browser.Network, file.strFileName, file.strFileName, 0, directory, file.strFileSize, browser.Trigger, DownloadHandler.SERVER_TYPE.FSERVE);
		}

		/// <summary>
		/// The server's own notice that a file waits in its queue.
		/// </summary>
		private void FServeRemotelyQueued(FServeBrowser browser, string file, int slot)
		{
			downloadManager.ProcessFileTransferRemotelyQueued(browser.Nick, file, slot);
		}

		/// <summary>
		/// The session is closed and the browser asks to be triggered again.
		/// </summary>
		private void FServeReconnectionRequest(FServeBrowser browser, string triggermessage)
		{
			// A null trigger message sends nothing.
			if(triggermessage != null)
				networkManager.SendMessageToNetwork(browser.Network, triggermessage);
		}

		/// <summary>
		/// One browser tab: the folder shown, its folders and files, and the session's status.
		/// </summary>
		private class FServeBrowserPage : System.Windows.Forms.Panel
		{
			/// <summary>
			/// Being a nested class, the page can call frmMain's private methods through this
			/// reference.
			/// </summary>
			private frmMain main;
			private FServeBrowser browser;
			private System.Windows.Forms.Panel pnlBar;
			private System.Windows.Forms.Label lblDirectory;
			private System.Windows.Forms.Button btnOpen;
			private System.Windows.Forms.Button btnRoot;
			private System.Windows.Forms.Button btnGet;
			private System.Windows.Forms.ListView lvListing;
			private System.Windows.Forms.Label lblStatus;
			private delegate void TextInvoker(string text);
			private delegate void ListingInvoker(FServeBrowser.FServeBrowserDirectoryEventArgs e);
			private delegate void QueuedInvoker(string file, int slot);

			public FServeBrowserPage(frmMain main, FServeBrowser browser)
			{
				this.main = main;
				this.browser = browser;
				InitializeComponent();
				browser.OnDirectoryListingComplete += new FServeBrowser.FServeBrowserDirectoryHandler(browser_OnDirectoryListingComplete);
				browser.OnStatusChanged += new FServeBrowser.FServeBrowserStatusHandler(browser_OnStatusChanged);
				browser.OnRemotelyQueued += new FServeBrowser.FServeRemptelyQueuedHandler(browser_OnRemotelyQueued);
				browser.OnReconnectionRequest += new FServeBrowser.FServeBrowserReconnectHandler(browser_OnReconnectionRequest);
			}

			private void InitializeComponent()
			{
				this.pnlBar = new System.Windows.Forms.Panel();
				this.lblDirectory = new System.Windows.Forms.Label();
				this.btnOpen = new System.Windows.Forms.Button();
				this.btnRoot = new System.Windows.Forms.Button();
				this.btnGet = new System.Windows.Forms.Button();
				this.lvListing = new System.Windows.Forms.ListView();
				this.lblStatus = new System.Windows.Forms.Label();
				// 
				// btnOpen
				// 
				this.btnOpen.Location = new System.Drawing.Point(4, 4);
				this.btnOpen.Size = new System.Drawing.Size(75, 23);
				this.btnOpen.Text = "Open";
				this.btnOpen.Click += new System.EventHandler(this.btnOpen_Click);
				// 
				// btnRoot
				// 
				this.btnRoot.Location = new System.Drawing.Point(83, 4);
				this.btnRoot.Size = new System.Drawing.Size(75, 23);
				this.btnRoot.Text = "Root";
				this.btnRoot.Click += new System.EventHandler(this.btnRoot_Click);
				// 
				// btnGet
				// 
				this.btnGet.Location = new System.Drawing.Point(162, 4);
				this.btnGet.Size = new System.Drawing.Size(75, 23);
				this.btnGet.Text = "Get";
				this.btnGet.Click += new System.EventHandler(this.btnGet_Click);
				// 
				// lblDirectory
				// 
				this.lblDirectory.Location = new System.Drawing.Point(245, 8);
				this.lblDirectory.Size = new System.Drawing.Size(400, 18);
				this.lblDirectory.Text = "";
				// 
				// pnlBar
				// 
				this.pnlBar.Controls.Add(this.btnOpen);
				this.pnlBar.Controls.Add(this.btnRoot);
				this.pnlBar.Controls.Add(this.btnGet);
				this.pnlBar.Controls.Add(this.lblDirectory);
				this.pnlBar.Dock = System.Windows.Forms.DockStyle.Top;
				this.pnlBar.Height = 31;
				// 
				// lvListing
				// 
				this.lvListing.Columns.Add("Name", 300, HorizontalAlignment.Left);
				this.lvListing.Columns.Add("Type", 80, HorizontalAlignment.Left);
				this.lvListing.Columns.Add("Size", 90, HorizontalAlignment.Left);
				this.lvListing.Dock = System.Windows.Forms.DockStyle.Fill;
				this.lvListing.FullRowSelect = true;
				this.lvListing.HideSelection = false;
				this.lvListing.MultiSelect = false;
				this.lvListing.View = System.Windows.Forms.View.Details;
				this.lvListing.DoubleClick += new System.EventHandler(this.lvListing_DoubleClick);
				// 
				// lblStatus
				// 
				this.lblStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
				this.lblStatus.Height = 20;
				this.lblStatus.Text = "";
				// 
				// FServeBrowserPage
				// 
				this.Controls.Add(this.lvListing);
				this.Controls.Add(this.pnlBar);
				this.Controls.Add(this.lblStatus);
			}

			#region Browser events (socket and timer threads)
			private void browser_OnDirectoryListingComplete(object sender, FServeBrowser.FServeBrowserDirectoryEventArgs e)
			{
				// Posting through main reaches the same UI thread that owns this page.
				main.BeginInvoke(new ListingInvoker(ShowListing), new object[] {e});
			}

			private void browser_OnStatusChanged(object sender, FServeBrowser.FServeBrowserStatusEventArgs e)
			{
				// The idle report comes every second while nothing arrives: it would hide the rest.
				if(e.Status != FServeBrowser.CURRENT_STATUS.IDLE && main.IsHandleCreated)
					main.BeginInvoke(new TextInvoker(ShowStatus), new object[] {e.Message});
			}

			private void browser_OnRemotelyQueued(object sender, FServeBrowser.FServeRemotelyQueuedEventArgs e)
			{
				main.BeginInvoke(new QueuedInvoker(ShowQueued), new object[] {e.File, e.Slot});
			}

			private void browser_OnReconnectionRequest(object sender, FServeBrowser.FServeBrowserReconnectEventArgs e)
			{
				main.BeginInvoke(new TextInvoker(ShowReconnecting), new object[] {e.TriggerMessage});
			}
			#endregion

			/// <summary>
			/// Runs on the UI thread only, reached through BeginInvoke or from the page's own
			/// button handlers.
			/// </summary>
			private void ShowStatus(string text)
			{
				lblStatus.Text = text;
			}

			private void ShowQueued(string file, int slot)
			{
				// The download manager is told first, then the tab shows the slot.
				main.FServeRemotelyQueued(browser, file, slot);
				ShowStatus("Queued " + file + " in slot " + slot);
			}

			private void ShowReconnecting(string triggermessage)
			{
				// A null message is passed on as is; the status text is set either way.
				main.FServeReconnectionRequest(browser, triggermessage);
				ShowStatus("Session closed: triggering again...");
			}

			private void ShowListing(FServeBrowser.FServeBrowserDirectoryEventArgs e)
			{
				// The label is the only record of the folder shown: Folder reads it back for Open
				// and Get.
				lblDirectory.Text = e.Directory;
				// BeginUpdate and EndUpdate hold off repainting while the list is refilled, with
				// folders first and files after.
				lvListing.BeginUpdate();
				lvListing.Items.Clear();
				foreach(FServeBrowser.FServeFolder folder in e.Folders)
				{
					ListViewItem item = new ListViewItem(folder.strFolderName);
					item.SubItems.Add("Folder");
					item.SubItems.Add("");
					// The Tag's type, folder or file, is what Open and Get use to decide what to
					// do.
					item.Tag = folder;
					lvListing.Items.Add(item);
				}
				foreach(FServeBrowser.FServeFile file in e.Files)
				{
					ListViewItem item = new ListViewItem(file.strFileName);
					item.SubItems.Add(file.strFileExtension);
					item.SubItems.Add(file.strFileSize);
					item.Tag = file;
					lvListing.Items.Add(item);
				}
				lvListing.EndUpdate();
			}

			public FServeBrowser Browser
			{
				get{ return browser; }
			}

			private string Folder
			{
				get{ return lblDirectory.Text; }
			}

			private void btnOpen_Click(object sender, EventArgs e)
			{
				if(lvListing.SelectedItems.Count == 0)
					return;
				object tag = lvListing.SelectedItems[0].Tag;
				if(tag is FServeBrowser.FServeFolder)
				{
					// For a Folder of "\Movies\" and a subfolder "New", the trailing backslash is
					// trimmed and the path becomes "\Movies\New". An empty Folder gives "\New".
					string dir = Folder.TrimEnd('\\') + @"\" + ((FServeBrowser.FServeFolder)tag).strFolderName;
					browser.GoToDirectory(dir);
				}
				else
				{
					// A selected file is requested as if Get had been pressed.
					btnGet_Click(sender, e);
				}
			}

			private void lvListing_DoubleClick(object sender, EventArgs e)
			{
				btnOpen_Click(sender, e);
			}

			private void btnRoot_Click(object sender, EventArgs e)
			{
				// Root does nothing until the browser has a current directory.
				if(browser.CurrentDirectory != null)
					browser.GoToRoot();
			}

			private void btnGet_Click(object sender, EventArgs e)
			{
				// Folders and an empty selection are ignored, since only files can be requested.
				if(lvListing.SelectedItems.Count == 0 || !(lvListing.SelectedItems[0].Tag is FServeBrowser.FServeFile))
					return;
				FServeBrowser.FServeFile file = (FServeBrowser.FServeFile)lvListing.SelectedItems[0].Tag;
				main.GetFServeFile(browser, Folder, file);
				ShowStatus("Asked for " + file.strFileName);
			}
		}
		#endregion
	}
}
