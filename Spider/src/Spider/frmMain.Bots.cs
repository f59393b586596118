/*
 * Builds the Bots page in code and keeps two list views in step with the bot manager. Every change
 * to a bot goes to UpdateBotItem, which finds the bot's row by comparing Tag references and adds a
 * row if there is none. Selecting a bot rebuilds the packs list from its Packs. A pack added later
 * to the selected bot is appended directly, without a rebuild. The Request Pack button and a
 * double-click on a pack both pass the pack's bot, network, title, number and size to
 * downloadManager.
 */
using System;
using System.Windows.Forms;
using XDCCHandler;
using ListViewPlus;

namespace Spider
{
	/// <summary>
	/// The Bots page: the XDCC bots seen in channel ads and the packs of the selected bot, kept
	/// current from the XDCCBotManager events (they arrive on socket threads, hence Invoke).
	/// </summary>
	public partial class frmMain
	{
		#region Bots vars
		private XDCCBotManager xdccBotManager;
		private System.Windows.Forms.Panel pnlBots;
		private ListViewPlus.ListViewEx lvBots;
		private ListViewPlus.ListViewEx lvPacks;
		private System.Windows.Forms.Panel pnlPacksBar;
		private System.Windows.Forms.Button btnRequestPack;
		private System.Windows.Forms.Splitter splBots;
		private System.Windows.Forms.ColumnHeader chBotNick;
		private System.Windows.Forms.ColumnHeader chBotNetwork;
		private System.Windows.Forms.ColumnHeader chBotOnline;
		private System.Windows.Forms.ColumnHeader chBotSlots;
		private System.Windows.Forms.ColumnHeader chBotQueues;
		private System.Windows.Forms.ColumnHeader chBotPacks;
		private System.Windows.Forms.ColumnHeader chPackNumber;
		private System.Windows.Forms.ColumnHeader chPackDownloads;
		private System.Windows.Forms.ColumnHeader chPackSize;
		private System.Windows.Forms.ColumnHeader chPackTitle;
		#endregion

		private void InitializeBots()
		{
			xdccBotManager = new XDCCBotManager(this);
			// Four of the manager's events share one handler because each needs the same full
			// refresh of the bot's row.
			xdccBotManager.OnXDCCBotCreated += new XDCCBot.XDCCBotHandler(xdccBotManager_OnXDCCBotChanged);
			xdccBotManager.OnXDCCBotSlotStatusChanged += new XDCCBot.XDCCBotHandler(xdccBotManager_OnXDCCBotChanged);
			xdccBotManager.OnXDCCBotOnlineStatusChanged += new XDCCBot.XDCCBotHandler(xdccBotManager_OnXDCCBotChanged);
			xdccBotManager.OnXDCCBotNickChanged += new XDCCBot.XDCCBotHandler(xdccBotManager_OnXDCCBotChanged);
			xdccBotManager.OnXDCCBotPackAdded += new XDCCBot.XDCCBotEventHandler(xdccBotManager_OnXDCCBotPackAdded);

			this.pnlBots = new System.Windows.Forms.Panel();
			this.lvBots = new ListViewPlus.ListViewEx();
			this.lvPacks = new ListViewPlus.ListViewEx();
			this.pnlPacksBar = new System.Windows.Forms.Panel();
			this.btnRequestPack = new System.Windows.Forms.Button();
			this.splBots = new System.Windows.Forms.Splitter();
			this.chBotNick = new System.Windows.Forms.ColumnHeader();
			this.chBotNetwork = new System.Windows.Forms.ColumnHeader();
			this.chBotOnline = new System.Windows.Forms.ColumnHeader();
			this.chBotSlots = new System.Windows.Forms.ColumnHeader();
			this.chBotQueues = new System.Windows.Forms.ColumnHeader();
			this.chBotPacks = new System.Windows.Forms.ColumnHeader();
			this.chPackNumber = new System.Windows.Forms.ColumnHeader();
			this.chPackDownloads = new System.Windows.Forms.ColumnHeader();
			this.chPackSize = new System.Windows.Forms.ColumnHeader();
			this.chPackTitle = new System.Windows.Forms.ColumnHeader();
			// Layout of the panel stays suspended while its children are set up; ResumeLayout
			// further down ends it.
			this.pnlBots.SuspendLayout();
			// 
			// lvBots
			// 
			this.lvBots.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.chBotNick,
				this.chBotNetwork,
				this.chBotOnline,
				this.chBotSlots,
				this.chBotQueues,
				this.chBotPacks});
			// Among the top-docked controls, the one added last to pnlBots docks first. This list
			// therefore sits at the very top, with the splitter below it, then the button bar, and
			// the packs list fills what is left.
			this.lvBots.Dock = System.Windows.Forms.DockStyle.Top;
			this.lvBots.FullRowSelect = true;
			// Keeps the chosen bot highlighted while focus is in the packs list, so it stays clear
			// whose packs are shown.
			this.lvBots.HideSelection = false;
			// The handlers only read SelectedItems[0], so a single selection is all they need.
			this.lvBots.MultiSelect = false;
			this.lvBots.Name = "lvBots";
			this.lvBots.Size = new System.Drawing.Size(600, 200);
			this.lvBots.View = System.Windows.Forms.View.Details;
			this.lvBots.SelectedIndexChanged += new System.EventHandler(this.lvBots_SelectedIndexChanged);
			this.chBotNick.Text = "Nick";
			this.chBotNick.Width = 150;
			this.chBotNetwork.Text = "Network";
			this.chBotNetwork.Width = 120;
			this.chBotOnline.Text = "Online";
			this.chBotOnline.Width = 60;
			this.chBotSlots.Text = "Slots";
			this.chBotSlots.Width = 70;
			this.chBotQueues.Text = "Queues";
			this.chBotQueues.Width = 70;
			this.chBotPacks.Text = "Packs";
			this.chBotPacks.Width = 60;
			// 
			// splBots
			// 
			this.splBots.Dock = System.Windows.Forms.DockStyle.Top;
			this.splBots.Name = "splBots";
			// The splitter sits under the bots list and lets the user change that list's height.
			this.splBots.Size = new System.Drawing.Size(600, 4);
			// 
			// lvPacks
			// 
			this.lvPacks.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.chPackNumber,
				this.chPackDownloads,
				this.chPackSize,
				this.chPackTitle});
			this.lvPacks.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvPacks.FullRowSelect = true;
			this.lvPacks.HideSelection = false;
			this.lvPacks.Name = "lvPacks";
			this.lvPacks.View = System.Windows.Forms.View.Details;
			// A double-click goes through the button's handler and requests the first selected
			// pack.
			this.lvPacks.DoubleClick += new System.EventHandler(this.btnRequestPack_Click);
			this.chPackNumber.Text = "Pack";
			this.chPackNumber.Width = 60;
			this.chPackDownloads.Text = "Downloads";
			this.chPackDownloads.Width = 80;
			this.chPackSize.Text = "Size";
			this.chPackSize.Width = 80;
			this.chPackTitle.Text = "Title";
			this.chPackTitle.Width = 400;
			// 
			// btnRequestPack
			// 
			this.btnRequestPack.Location = new System.Drawing.Point(4, 4);
			this.btnRequestPack.Name = "btnRequestPack";
			this.btnRequestPack.Size = new System.Drawing.Size(110, 23);
			this.btnRequestPack.Text = "Request Pack";
			this.btnRequestPack.Click += new System.EventHandler(this.btnRequestPack_Click);
			// 
			// pnlPacksBar
			// 
			this.pnlPacksBar.Controls.Add(this.btnRequestPack);
			this.pnlPacksBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlPacksBar.Height = 31;
			this.pnlPacksBar.Name = "pnlPacksBar";
			// 
			// pnlBots
			// 
			this.pnlBots.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.lvPacks,
				this.pnlPacksBar,
				this.splBots,
				this.lvBots});
			this.pnlBots.Name = "pnlBots";
			this.pnlBots.ResumeLayout(false);

			AddPage("Bots", pnlBots);
		}

		#region Bots handlers
		/// <summary>
		/// A bot was created or its slots, online state or nick changed: its row is added or
		/// brought up to date.
		/// </summary>
		private void xdccBotManager_OnXDCCBotChanged(XDCCBot xdccbot)
		{
			if(InvokeRequired)
			{
				// Invoke blocks the socket thread until the row is updated and calls this handler
				// again on the UI thread, where InvokeRequired is false.
				Invoke(new XDCCBot.XDCCBotHandler(xdccBotManager_OnXDCCBotChanged), new object[] {xdccbot});
				return;
			}
			UpdateBotItem(xdccbot);
		}

		private void xdccBotManager_OnXDCCBotPackAdded(Pack pack)
		{
			if(InvokeRequired)
			{
				Invoke(new XDCCBot.XDCCBotEventHandler(xdccBotManager_OnXDCCBotPackAdded), new object[] {pack});
				return;
			}
			// The owner's row is refreshed first, so its Packs cell shows the new count.
			UpdateBotItem(pack.Owner);
			// The pack is appended only when its owner is the selected bot. Other bots' packs
			// appear the next time that bot is selected and its list is rebuilt.
			if(lvBots.SelectedItems.Count > 0 && lvBots.SelectedItems[0].Tag == pack.Owner)
				lvPacks.Items.Add(CreatePackItem(pack));
		}

		private void lvBots_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Redrawing stays off while the list is rebuilt. The list is cleared even when no bot
			// is selected, so deselecting empties it.
			lvPacks.BeginUpdate();
			lvPacks.Items.Clear();
			if(lvBots.SelectedItems.Count > 0)
			{
				XDCCBot xdccbot = (XDCCBot) lvBots.SelectedItems[0].Tag;
				foreach(Pack pack in xdccbot.Packs)
					lvPacks.Items.Add(CreatePackItem(pack));
			}
			lvPacks.EndUpdate();
		}

		private void UpdateBotItem(XDCCBot xdccbot)
		{
			Item item = null;
			// Rows are searched one by one, comparing Tag by reference, so each event costs one
			// pass over the bots list.
			foreach(Item i in lvBots.Items)
			{
				if(i.Tag == xdccbot)
				{
					item = i;
					break;
				}
			}
			if(item == null)
			{
				// Six empty cells, one per column, so that every SubItems index set below exists.
				item = new Item(new string[] {"", "", "", "", "", ""});
				item.Tag = xdccbot;
				lvBots.Items.Add(item);
			}
			item.ToolTip = xdccbot.Nick + " on " + xdccbot.Network;
			item.SubItems[0].Text = xdccbot.Nick;
			item.SubItems[1].Text = xdccbot.Network;
			item.SubItems[2].Text = xdccbot.IsOnline ? "Yes" : "No";
			// The ads give free and total slots; no parser keeps a queue count, so Queues stays
			// empty.
			item.SubItems[3].Text = xdccbot.TotalSlots == null ? "" : xdccbot.FreeSlots + "/" + xdccbot.TotalSlots;
			item.SubItems[5].Text = xdccbot.Packs.Count.ToString();
		}

		private Item CreatePackItem(Pack pack)
		{
			// Cell order matches the columns: Pack, Downloads, Size, Title.
			Item item = new Item(new string[] {pack.PackNumber, pack.Downloads, pack.PackSize, pack.PackTitle});
			item.Tag = pack;
			item.ToolTip = pack.PackTitle;
			return item;
		}

		/// <summary>
		/// Asks the selected pack's bot for it. The ad parser keeps the pack's file name in
		/// PackTitle and its size in PackSize; an XDCC pack has no directory and no trigger.
		/// </summary>
		private void btnRequestPack_Click(object sender, EventArgs e)
		{
			// A click or double-click with nothing selected does nothing.
			if(lvPacks.SelectedItems.Count == 0)
				return;
			// If several packs are selected, only the first is requested.
			RequestPack((Pack) lvPacks.SelectedItems[0].Tag);
		}

		/// <summary>
		/// Asks the pack's bot for it and queues the transfer.
		/// </summary>
		private void RequestPack(Pack pack)
		{
			// PackNumber must be plain digits, so "12" becomes 12; int.Parse throws on any other
			// text. The title is passed twice, once in each of the two leading string parameters.
			downloadManager.ProcessFileRequest(pack.Owner.Nick, pack.Owner.Network, pack.PackTitle, pack.PackTitle, int.Parse(pack.PackNumber), "", pack.PackSize, "", DownloadHandler.SERVER_TYPE.XDCC);
		}
		#endregion
	}
}
