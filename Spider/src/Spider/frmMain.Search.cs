/*
 * Builds the Search page and the auto-download filter of the main form. InitializeSearch creates a
 * SearchManager over the form's dbm, builds the page's controls and adds them as a tab. It then
 * creates a FilterManager over the bots and puts a Filter item into the File menu. The Search
 * button starts a search or stops the running one. Results arrive on search threads and are passed
 * through Invoke to AddSearchResult, which keeps each PacketInfo in its row's Tag so that Get and
 * double-click can request it. Packs the filter accepts, whether new or found by a refilter, go to
 * RequestPack on the UI thread.
 */
using System;
using System.Windows.Forms;
using Spider.Components;
using XDCCHandler;
using DownloadHandler;

namespace Spider
{
	/// <summary>
	/// The Search page: a query over the packet database and over the packs advertised while the
	/// search runs, with the size and network bounds of SearchManager.
	/// </summary>
	public partial class frmMain
	{
		#region Search vars
		/// <summary>
		/// Its IsActive decides whether the Search button starts a search or stops the running one.
		/// </summary>
		private SearchManager searchManager;
		private FilterManager filterManager;
		/// <summary>
		/// Created in code rather than by the designer and inserted into mnuFile by
		/// InitializeFilter.
		/// </summary>
		private System.Windows.Forms.MenuItem mnuFilter;

		private System.Windows.Forms.Panel pnlSearch;
		private System.Windows.Forms.Panel pnlSearchBar;
		private System.Windows.Forms.Label lblSearch;
		private System.Windows.Forms.TextBox txtSearch;
		private System.Windows.Forms.Label lblSearchMinSize;
		private System.Windows.Forms.NumericUpDown nudSearchMinSize;
		private System.Windows.Forms.Label lblSearchMaxSize;
		private System.Windows.Forms.NumericUpDown nudSearchMaxSize;
		private System.Windows.Forms.Label lblSearchNetwork;
		private System.Windows.Forms.ComboBox cboSearchNetwork;
		private System.Windows.Forms.Button btnSearch;
		private System.Windows.Forms.Button btnSearchGet;
		private ListViewPlus.ListViewEx lvSearchResults;
		private System.Windows.Forms.ColumnHeader colSearchTitle;
		private System.Windows.Forms.ColumnHeader colSearchSize;
		private System.Windows.Forms.ColumnHeader colSearchPack;
		private System.Windows.Forms.ColumnHeader colSearchBot;
		private System.Windows.Forms.ColumnHeader colSearchNetwork;
		private System.Windows.Forms.ColumnHeader colSearchDownloads;
		private System.Windows.Forms.ColumnHeader colSearchLastSeen;
		#endregion

		private void InitializeSearch()
		{
			searchManager = new SearchManager();
			searchManager.dbm = dbm;
			// The handler is attached before the page and its Search button exist, so no search
			// can start without it.
			searchManager.OnItemFound += new SearchManager.ItemFoundEventHandler(searchManager_OnItemFound);

			// Must run before AddPage: pnlSearch is created here, and AddPage would fail on a null
			// page when it sets Dock.
			InitializeSearchPage();
			AddPage("Search", pnlSearch);

			// Uses xdccBotManager, so the constructor must call InitializeBots before
			// InitializeSearch, which it does.
			InitializeFilter(xdccBotManager.XDCCBots);
		}

		/// <summary>
		/// The auto-download filter over the bots' packs: edited from File > Filter... in the
		/// properties dialog and saved to Data\Filter.xml.
		/// </summary>
		private void InitializeFilter(XDCCBotCollection bots)
		{
			filterManager = new FilterManager(bots, dbm);
			filterManager.OnPacketRefiltered += new FilterPacketEventHandler(filterManager_OnPacketRefiltered);

			mnuFilter = new System.Windows.Forms.MenuItem("F&ilter...", new System.EventHandler(mnuFilter_Click));
			// Inserts at Exit's index, so Filter comes just above Exit. With Profile, Settings,
			// Exit, Filter goes in at index 2 and Exit moves to 3.
			mnuFile.MenuItems.Add(mnuFile.MenuItems.IndexOf(mnuExit), mnuFilter);
		}

		#region Filter
		private void mnuFilter_Click(object sender, EventArgs e)
		{
			dlgProperties dlg = new dlgProperties(filterManager.Filter, "Filter");
			if(dlg.ShowDialog(this) != DialogResult.OK)
				return;
			// A failed save only warns, and the refilter below still runs with the edited filter.
			if(!filterManager.SaveFilter())
				MessageBox.Show(this, "The filter could not be saved to Data\\Filter.xml; it holds for this session only.", "Filter", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			// Refilter is skipped for an inactive filter, since while off it would raise every
			// listed pack.
			if(filterManager.Filter.IsActive)
				filterManager.Refilter();
		}

		/// <summary>
		/// A new pack from the bots (on the UI thread): queued when the active filter accepts it.
		/// </summary>
		private void FilterNewPack(Pack pack)
		{
			// AnalizePacket is reached only when the filter is active, because && stops at the
			// first false.
			if(filterManager.Filter.IsActive && filterManager.AnalizePacket(pack))
				RequestPack(pack);
		}

		/// <summary>
		/// Arrives on the refilter thread. Refilter raises every listed pack while the filter is
		/// off, so only an active filter's packs are queued.
		/// </summary>
		private void filterManager_OnPacketRefiltered(Pack pack)
		{
			// Invoke needs a created window handle, and after closing the form is disposed, so
			// events that come before the window exists or after it is gone are dropped.
			if(!filterManager.Filter.IsActive || !IsHandleCreated || IsDisposed)
				return;
			// Invoke is synchronous, so the refilter thread waits until RequestPack has run. The
			// catch covers a window that closes between the check and the call.
			try { Invoke(new FilterPacketEventHandler(RequestPack), new object[] {pack}); }
			catch(ObjectDisposedException) { }
		}

		#endregion

		#region Search page
		private void btnSearch_Click(object sender, EventArgs e)
		{
			// A second click while a search runs stops it and puts the button's text back.
			if(searchManager.IsActive)
			{
				searchManager.StopSearch();
				btnSearch.Text = "Search";
				return;
			}
			// An empty or all-space query does nothing, and the button keeps the text "Search".
			if(txtSearch.Text.Trim() == "")
				return;

			// Old rows are cleared only when a new search starts; stopping a search keeps them.
			lvSearchResults.Items.Clear();
			// Decimal to int. Both boxes range from -1 to 1000000 and start at -1, and that -1 is
			// passed on unchanged.
			searchManager.MinSize = (int) nudSearchMinSize.Value;
			searchManager.MaxSize = (int) nudSearchMaxSize.Value;
			// A blank box becomes "All Networks", the same text the list offers first.
			searchManager.SearchNetowrk = cboSearchNetwork.Text.Trim() == "" ? "All Networks" : cboSearchNetwork.Text.Trim();
			searchManager.StartSearch(txtSearch.Text.Trim());
			btnSearch.Text = "Stop";
		}

		/// <summary>
		/// Arrives on the search threads: the row is added on the UI thread.
		/// </summary>
		private void searchManager_OnItemFound(PacketInfo packet)
		{
			// Same guard as the refilter handler: no row is added before the handle exists or
			// after disposal.
			if(!IsHandleCreated || IsDisposed)
				return;
			// Synchronous, so the search thread waits until the row is in the list.
			try { Invoke(new SearchManager.ItemFoundEventHandler(AddSearchResult), new object[] {packet}); }
			catch(ObjectDisposedException) { }
		}

		private void AddSearchResult(PacketInfo packet)
		{
			// The cells follow the column order set in InitializeSearchPage: Title, Size, Pack,
			// Bot (strServer), Network, Gets (strDownloads), Last seen.
			ListViewPlus.Item item = new ListViewPlus.Item(packet.strTitle);
			item.SubItems.Add(packet.strSize);
			item.SubItems.Add(packet.strPack);
			item.SubItems.Add(packet.strServer);
			item.SubItems.Add(packet.strNetwork);
			item.SubItems.Add(packet.strDownloads);
			// A packet whose lastSeen is DateTime.MinValue shows "now" instead of a date.
			item.SubItems.Add(packet.lastSeen == DateTime.MinValue ? "now" : packet.lastSeen.ToString());
			// btnSearchGet_Click casts this back to PacketInfo to make the request.
			item.Tag = packet;
			item.ToolTip = packet.strTitle;
			lvSearchResults.Items.Add(item);
		}

		/// <summary>
		/// The list offers the networks of the server list as it is when the box opens.
		/// </summary>
		private void cboSearchNetwork_DropDown(object sender, EventArgs e)
		{
			// The text is saved and put back so that a network typed into the box survives the
			// rebuild of the list.
			string strText = cboSearchNetwork.Text;
			cboSearchNetwork.Items.Clear();
			cboSearchNetwork.Items.Add("All Networks");
			// The Contains check keeps duplicates out, including a network that is itself named
			// "All Networks".
			foreach(string network in networkManager.GetAllNetworks())
				if(!cboSearchNetwork.Items.Contains(network))
					cboSearchNetwork.Items.Add(network);
			cboSearchNetwork.Text = strText;
		}

		private void btnSearchGet_Click(object sender, EventArgs e)
		{
			// Each selected row is requested in turn; with no selection nothing happens.
			foreach(ListViewItem item in lvSearchResults.SelectedItems)
				RequestSearchResult((PacketInfo) item.Tag);
		}

		private void lvSearchResults_DoubleClick(object sender, EventArgs e)
		{
			// A double-click works like Get, for all the selected rows and not only the one
			// clicked.
			btnSearchGet_Click(sender, e);
		}

		/// <summary>
		/// Asks the bot for a found pack, as the Bots page does for a user's request.
		/// </summary>
		private void RequestSearchResult(PacketInfo packet)
		{
			// The bot is given as strServer. A strPack that is not an integer makes int.Parse
			// throw.
			downloadManager.ProcessFileRequest(packet.strServer, packet.strNetwork, packet.strTitle, packet.strTitle, int.Parse(packet.strPack), "", packet.strSize, "", SERVER_TYPE.XDCC);
		}

		private void InitializeSearchPage()
		{
			this.pnlSearch = new System.Windows.Forms.Panel();
			this.pnlSearchBar = new System.Windows.Forms.Panel();
			this.lblSearch = new System.Windows.Forms.Label();
			this.txtSearch = new System.Windows.Forms.TextBox();
			this.lblSearchMinSize = new System.Windows.Forms.Label();
			this.nudSearchMinSize = new System.Windows.Forms.NumericUpDown();
			this.lblSearchMaxSize = new System.Windows.Forms.Label();
			this.nudSearchMaxSize = new System.Windows.Forms.NumericUpDown();
			this.lblSearchNetwork = new System.Windows.Forms.Label();
			this.cboSearchNetwork = new System.Windows.Forms.ComboBox();
			this.btnSearch = new System.Windows.Forms.Button();
			this.btnSearchGet = new System.Windows.Forms.Button();
			this.lvSearchResults = new ListViewPlus.ListViewEx();
			this.colSearchTitle = new System.Windows.Forms.ColumnHeader();
			this.colSearchSize = new System.Windows.Forms.ColumnHeader();
			this.colSearchPack = new System.Windows.Forms.ColumnHeader();
			this.colSearchBot = new System.Windows.Forms.ColumnHeader();
			this.colSearchNetwork = new System.Windows.Forms.ColumnHeader();
			this.colSearchDownloads = new System.Windows.Forms.ColumnHeader();
			this.colSearchLastSeen = new System.Windows.Forms.ColumnHeader();
			// Paired with EndInit and ResumeLayout at the end, so layout and the NumericUpDown
			// value checks wait until every property is set.
			this.pnlSearch.SuspendLayout();
			this.pnlSearchBar.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudSearchMinSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSearchMaxSize)).BeginInit();
			// 
			// lblSearch
			// 
			this.lblSearch.Location = new System.Drawing.Point(8, 11);
			this.lblSearch.Name = "lblSearch";
			this.lblSearch.Size = new System.Drawing.Size(48, 16);
			this.lblSearch.Text = "Words:";
			// 
			// txtSearch
			// 
			this.txtSearch.Location = new System.Drawing.Point(56, 8);
			this.txtSearch.Name = "txtSearch";
			this.txtSearch.Size = new System.Drawing.Size(200, 20);
			// 
			// lblSearchMinSize
			// 
			this.lblSearchMinSize.Location = new System.Drawing.Point(264, 11);
			this.lblSearchMinSize.Name = "lblSearchMinSize";
			this.lblSearchMinSize.Size = new System.Drawing.Size(56, 16);
			this.lblSearchMinSize.Text = "Min MB:";
			// 
			// nudSearchMinSize
			// 
			this.nudSearchMinSize.Location = new System.Drawing.Point(320, 8);
			// Minimum must reach -1 for the start value of -1 to be allowed; the upper bound is
			// 1000000 MB.
			this.nudSearchMinSize.Maximum = new decimal(1000000);
			this.nudSearchMinSize.Minimum = new decimal(-1);
			this.nudSearchMinSize.Name = "nudSearchMinSize";
			this.nudSearchMinSize.Size = new System.Drawing.Size(64, 20);
			this.nudSearchMinSize.Value = new decimal(-1);
			// 
			// lblSearchMaxSize
			// 
			this.lblSearchMaxSize.Location = new System.Drawing.Point(392, 11);
			this.lblSearchMaxSize.Name = "lblSearchMaxSize";
			this.lblSearchMaxSize.Size = new System.Drawing.Size(56, 16);
			this.lblSearchMaxSize.Text = "Max MB:";
			// 
			// nudSearchMaxSize
			// 
			this.nudSearchMaxSize.Location = new System.Drawing.Point(448, 8);
			// Same range and start value as the minimum box.
			this.nudSearchMaxSize.Maximum = new decimal(1000000);
			this.nudSearchMaxSize.Minimum = new decimal(-1);
			this.nudSearchMaxSize.Name = "nudSearchMaxSize";
			this.nudSearchMaxSize.Size = new System.Drawing.Size(64, 20);
			this.nudSearchMaxSize.Value = new decimal(-1);
			// 
			// lblSearchNetwork
			// 
			this.lblSearchNetwork.Location = new System.Drawing.Point(520, 11);
			this.lblSearchNetwork.Name = "lblSearchNetwork";
			this.lblSearchNetwork.Size = new System.Drawing.Size(56, 16);
			this.lblSearchNetwork.Text = "Network:";
			// 
			// cboSearchNetwork
			// 
			this.cboSearchNetwork.Items.AddRange(new object[] {"All Networks"});
			this.cboSearchNetwork.Location = new System.Drawing.Point(576, 8);
			this.cboSearchNetwork.Name = "cboSearchNetwork";
			this.cboSearchNetwork.Size = new System.Drawing.Size(104, 21);
			this.cboSearchNetwork.Text = "All Networks";
			this.cboSearchNetwork.DropDown += new System.EventHandler(this.cboSearchNetwork_DropDown);
			// 
			// btnSearch
			// 
			this.btnSearch.Location = new System.Drawing.Point(688, 7);
			this.btnSearch.Name = "btnSearch";
			this.btnSearch.Size = new System.Drawing.Size(48, 23);
			this.btnSearch.Text = "Search";
			this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
			// 
			// btnSearchGet
			// 
			this.btnSearchGet.Location = new System.Drawing.Point(740, 7);
			this.btnSearchGet.Name = "btnSearchGet";
			this.btnSearchGet.Size = new System.Drawing.Size(44, 23);
			this.btnSearchGet.Text = "Get";
			this.btnSearchGet.Click += new System.EventHandler(this.btnSearchGet_Click);
			// 
			// pnlSearchBar
			// 
			this.pnlSearchBar.Controls.Add(this.lblSearch);
			this.pnlSearchBar.Controls.Add(this.txtSearch);
			this.pnlSearchBar.Controls.Add(this.lblSearchMinSize);
			this.pnlSearchBar.Controls.Add(this.nudSearchMinSize);
			this.pnlSearchBar.Controls.Add(this.lblSearchMaxSize);
			this.pnlSearchBar.Controls.Add(this.nudSearchMaxSize);
			this.pnlSearchBar.Controls.Add(this.lblSearchNetwork);
			this.pnlSearchBar.Controls.Add(this.cboSearchNetwork);
			this.pnlSearchBar.Controls.Add(this.btnSearch);
			this.pnlSearchBar.Controls.Add(this.btnSearchGet);
			this.pnlSearchBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlSearchBar.Name = "pnlSearchBar";
			this.pnlSearchBar.Size = new System.Drawing.Size(792, 36);
			// 
			// lvSearchResults
			// 
			this.colSearchTitle.Text = "Title";
			this.colSearchTitle.Width = 280;
			this.colSearchSize.Text = "Size";
			this.colSearchSize.Width = 60;
			this.colSearchPack.Text = "Pack";
			this.colSearchPack.Width = 50;
			this.colSearchBot.Text = "Bot";
			this.colSearchBot.Width = 100;
			this.colSearchNetwork.Text = "Network";
			this.colSearchNetwork.Width = 100;
			this.colSearchDownloads.Text = "Gets";
			this.colSearchDownloads.Width = 50;
			this.colSearchLastSeen.Text = "Last seen";
			this.colSearchLastSeen.Width = 130;
			// The order of these columns is the order of the SubItems in AddSearchResult.
			this.lvSearchResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.colSearchTitle, this.colSearchSize, this.colSearchPack, this.colSearchBot, this.colSearchNetwork, this.colSearchDownloads, this.colSearchLastSeen});
			this.lvSearchResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvSearchResults.FullRowSelect = true;
			// Keeps the selected rows marked while focus is on the Get button.
			this.lvSearchResults.HideSelection = false;
			this.lvSearchResults.Name = "lvSearchResults";
			this.lvSearchResults.View = System.Windows.Forms.View.Details;
			this.lvSearchResults.DoubleClick += new System.EventHandler(this.lvSearchResults_DoubleClick);
			// 
			// pnlSearch
			// 
			this.pnlSearch.Controls.Add(this.lvSearchResults);
			this.pnlSearch.Controls.Add(this.pnlSearchBar);
			this.pnlSearch.Name = "pnlSearch";
			((System.ComponentModel.ISupportInitialize)(this.nudSearchMinSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudSearchMaxSize)).EndInit();
			// No layout pass here; the page is laid out once AddPage docks it into pnlPages.
			this.pnlSearchBar.ResumeLayout(false);
			this.pnlSearch.ResumeLayout(false);
		}
		#endregion
	}
}
