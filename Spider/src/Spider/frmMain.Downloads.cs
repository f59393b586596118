/*
 * Runs the Transfers page: one list row per transfer, fed by the DownloadManager's events, plus
 * side-panel actions on the selected rows and a details pane for the first selected row.
 * InitializeDownloads builds the manager from the settings, builds the page, joins the three
 * handlers and only then calls Load. Any queue entries raised while loading therefore reach the
 * list. Each handler may be called from a transfer thread, so it posts itself back to the UI
 * thread with BeginInvoke and returns. Every row's Tag is its queue entry, and its cells follow
 * the column order Title, Size, Progress, Speed, Status. The code reads cells by those positions.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DownloadHandler;
using ListViewPlus;

namespace Spider
{
	/// <summary>
	/// The Transfers page: a row per transfer kept current from the DownloadManager's events, the
	/// actions on the selected transfers and the details of the selected one.
	/// </summary>
	public partial class frmMain
	{
		#region Downloads Vars
		private DownloadManager downloadManager;
		private System.Windows.Forms.Panel pnlTransfers;
		private ListViewPlus.ListViewEx lvTransfers;
		private Spider.Controls.UserControls.TransferSidePanel transferSidePanel;
		private Spider.TransferInfoPane transferInfoPane;
		#endregion

		/// <summary>
		/// Creates the DownloadManager from the settings, joins its events to the page and loads
		/// the saved queue and history.
		/// </summary>
		private void InitializeDownloads()
		{
			Settings settings = settingsManager.Settings;
			// The five values go in the same order as in ApplySettingsChanges below, so both
			// constructions stay in step.
			downloadManager = new DownloadManager(settings.DownloadFolder, settings.MaxSimultaneousTransfers, settings.ReconnectionTimeout, settings.ConnectionTimeout, settings.RequestTimeout);

			// The page must exist before the handlers are joined, because every handler reads or
			// changes lvTransfers.
			InitializeTransfersPage();

			downloadManager.QueueAdded += new QueueEventHandler(downloadManager_QueueAdded);
			downloadManager.QueueRemoved += new QueueEventHandler(downloadManager_QueueRemoved);
			downloadManager.OnDCCFileTransferStatusChange += new DownloadManager.DCCFileTransferStatusChangeEventHandler(downloadManager_OnDCCFileTransferStatusChange);
			// Load comes after the handlers, so a QueueAdded raised while loading the saved queue
			// still gets a row.
			downloadManager.Load();

			AddPage("Transfers", pnlTransfers);
		}

		/// <summary>
		/// Hands changed settings on to the DownloadManager (after the settings dialog).
		/// </summary>
		private void ApplyDownloadSettings()
		{
			Settings settings = settingsManager.Settings;
			downloadManager.ApplySettingsChanges(settings.DownloadFolder, settings.MaxSimultaneousTransfers, settings.ReconnectionTimeout, settings.ConnectionTimeout, settings.RequestTimeout);
		}

		/// <summary>
		/// The window is going: its rows take no more events from the transfers' threads.
		/// </summary>
		private void CloseDownloads()
		{
			// A new delegate for the same method and target compares equal to the one added, so -=
			// removes the earlier subscription.
			downloadManager.QueueAdded -= new QueueEventHandler(downloadManager_QueueAdded);
			downloadManager.QueueRemoved -= new QueueEventHandler(downloadManager_QueueRemoved);
			downloadManager.OnDCCFileTransferStatusChange -= new DownloadManager.DCCFileTransferStatusChangeEventHandler(downloadManager_OnDCCFileTransferStatusChange);
		}

		#region Transfers Page
		private void InitializeTransfersPage()
		{
			this.pnlTransfers = new System.Windows.Forms.Panel();
			this.lvTransfers = new ListViewPlus.ListViewEx();
			this.transferSidePanel = new Spider.Controls.UserControls.TransferSidePanel();
			this.transferInfoPane = new Spider.TransferInfoPane();
			// Paired with ResumeLayout(false) at the end, so the controls are not laid out once
			// per property set.
			this.pnlTransfers.SuspendLayout();
			// 
			// lvTransfers
			// 
			this.lvTransfers.Columns.Add("Title", 280, HorizontalAlignment.Left);
			// The column positions 0 Title, 1 Size, 2 Progress, 3 Speed, 4 Status are the SubItems
			// indexes used throughout this page.
			this.lvTransfers.Columns.Add("Size", 80, HorizontalAlignment.Left);
			this.lvTransfers.Columns.Add("Progress", 70, HorizontalAlignment.Left);
			this.lvTransfers.Columns.Add("Speed", 90, HorizontalAlignment.Left);
			this.lvTransfers.Columns.Add("Status", 160, HorizontalAlignment.Left);
			this.lvTransfers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvTransfers.FullRowSelect = true;
			this.lvTransfers.HideSelection = false;
			this.lvTransfers.Name = "lvTransfers";
			this.lvTransfers.SelectedIndexChanged += new System.EventHandler(this.lvTransfers_SelectedIndexChanged);
			// 
			// transferSidePanel
			// 
			this.transferSidePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.transferSidePanel.Name = "transferSidePanel";
			this.transferSidePanel.Width = 200;
			this.transferSidePanel.OnStartClick += new System.EventHandler(this.transferSidePanel_OnStartClick);
			this.transferSidePanel.OnPauseClick += new System.EventHandler(this.transferSidePanel_OnPauseClick);
			this.transferSidePanel.OnCancelClick += new System.EventHandler(this.transferSidePanel_OnCancelClick);
			this.transferSidePanel.OnCancelAllClick += new System.EventHandler(this.transferSidePanel_OnCancelAllClick);
			this.transferSidePanel.OnClearCompletedClick += new System.EventHandler(this.transferSidePanel_OnClearCompletedClick);
			this.transferSidePanel.OnPreviewClick += new System.EventHandler(this.transferSidePanel_OnPreviewClick);
			// 
			// transferInfoPane
			// 
			this.transferInfoPane.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.transferInfoPane.Name = "transferInfoPane";
			// 
			// pnlTransfers
			// 
			this.pnlTransfers.Controls.Add(this.lvTransfers);
			this.pnlTransfers.Controls.Add(this.transferInfoPane);
			this.pnlTransfers.Controls.Add(this.transferSidePanel);
			this.pnlTransfers.Name = "pnlTransfers";
			this.pnlTransfers.ResumeLayout(false);
		}

		/// <summary>
		/// The row of a transfer id, or null. A row's Tag is its queue entry.
		/// </summary>
		private Item GetTransferRow(int id)
		{
			// This is a linear scan over all rows, run once per event, so the cost grows with the
			// number of transfers.
			foreach(Item item in lvTransfers.Items)
			{
				// Every row gets its Tag in downloadManager_QueueAdded, so the cast holds for
				// every row this page creates.
				if(((DownloadHandler.Queue)item.Tag).ID == id)
					return item;
			}
			return null;
		}

		private int GetTransferID(Item item)
		{
			return ((DownloadHandler.Queue)item.Tag).ID;
		}

		/// <summary>
		/// Shows the selected transfer in the info pane, from its row and the manager's status.
		/// </summary>
		private void ShowTransferInfo()
		{
			// With nothing selected, the pane shows its inactive text instead of stale details.
			if(lvTransfers.SelectedItems.Count == 0)
			{
				transferInfoPane.ShowInactiveText();
				return;
			}
			Item item = (Item)lvTransfers.SelectedItems[0];
			DownloadHandler.Queue queue = (DownloadHandler.Queue)item.Tag;
			// The row's progress, percent and size text are passed by ref so the manager can
			// replace them. Whatever it leaves in place is shown from the row.
			int progress = ((ProgressSubItem)item.SubItems[2]).Value;
			string percent = item.SubItems[2].Text, downloaded = item.SubItems[1].Text;
			downloadManager.GetTransferStatus(queue.ID, ref progress, ref percent, ref downloaded);
			transferInfoPane.currentTID = queue.ID;
			transferInfoPane.lblTitle.Text = "Title: " + item.Text;
			transferInfoPane.lblFileName.Text = "File Name: " + queue.File;
			transferInfoPane.lblServer.Text = "Server: " + queue.Nick;
			transferInfoPane.lblNetwork.Text = "Network: " + queue.Network;
			transferInfoPane.lblCurrentStatus.Text = "Current Status: " + item.SubItems[4].Text;
			transferInfoPane.lblProgress.Text = "Progress: " + percent + "  " + downloaded + "  " + item.SubItems[3].Text;
			transferInfoPane.pbProgress.Maximum = 100;
			// The value is clamped into the bar's 0..100 range, because a ProgressBar throws
			// outside Minimum..Maximum. For example, 130 becomes 100 and -5 becomes 0.
			transferInfoPane.pbProgress.Value = Math.Max(0, Math.Min(100, progress));
			string extension = downloadManager.GetFileExtension(queue.ID);
			// When the extension is empty, the pane keeps whatever Extension and file-type text it
			// already had.
			if(extension != "")
			{
				transferInfoPane.Extension = extension;
				transferInfoPane.lblFileType.Text = "File Type: " + extension;
			}
			transferInfoPane.HideInactiveText();
			transferInfoPane.Show();
		}

		private void lvTransfers_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowTransferInfo();
		}
		#endregion

		#region Transfer actions (TransferSidePanel links)
		private void transferSidePanel_OnStartClick(object sender, EventArgs e)
		{
			foreach(Item item in lvTransfers.SelectedItems)
				downloadManager.ResumeTransfer(GetTransferID(item));
		}

		private void transferSidePanel_OnPauseClick(object sender, EventArgs e)
		{
			foreach(Item item in lvTransfers.SelectedItems)
				downloadManager.PauseTransfer(GetTransferID(item));
		}

		private void transferSidePanel_OnCancelClick(object sender, EventArgs e)
		{
			// The IDs are copied first, because CancelTransfer can raise QueueRemoved on this
			// thread. That removes rows, and removing rows from the selected collection during
			// enumeration would break the loop.
			ArrayList ids = new ArrayList();
			foreach(Item item in lvTransfers.SelectedItems)
				ids.Add(GetTransferID(item));
			foreach(int id in ids)
				downloadManager.CancelTransfer(id);
		}

		private void transferSidePanel_OnCancelAllClick(object sender, EventArgs e)
		{
			// The same copy-then-cancel order is used, over every row rather than only the
			// selected ones.
			ArrayList ids = new ArrayList();
			foreach(Item item in lvTransfers.Items)
				ids.Add(GetTransferID(item));
			foreach(int id in ids)
				downloadManager.CancelTransfer(id);
		}

		/// <summary>
		/// A finished transfer has already left the manager's list for the history, so its row
		/// goes here; the manager clears what it still holds.
		/// </summary>
		private void transferSidePanel_OnClearCompletedClick(object sender, EventArgs e)
		{
			downloadManager.ClearCompleted();
			// The loop walks backwards so that RemoveAt does not shift rows not yet visited. With
			// rows 1 and 2 completed, row 2 goes first and row 1 keeps its index.
			for(int i=lvTransfers.Items.Count-1; i>=0; i--)
			{
				// The status cell text must match exactly; it is the text last set from
				// e.StatusMessage.
				if(lvTransfers.Items[i].SubItems[4].Text == "Completed")
					lvTransfers.Items.RemoveAt(i);
			}
		}

		private void transferSidePanel_OnPreviewClick(object sender, EventArgs e)
		{
			if(lvTransfers.SelectedItems.Count == 0)
				return;
			Item item = (Item)lvTransfers.SelectedItems[0];
			int id = GetTransferID(item);
			// A file counts as completed only when its row says so and the history still holds the
			// ID. OpenFile is given that flag, and a false return from OpenFile brings up the
			// message.
			bool completed = item.SubItems[4].Text == "Completed" && downloadManager.History.GetHistoryFromID(id) != null;
			if(!downloadManager.OpenFile(id, completed))
				MessageBox.Show(this, "The file is not there yet.", "Preview", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		#endregion

		#region DownloadManager events
		private void downloadManager_QueueAdded(DownloadHandler.Queue queue)
		{
			// The handler re-posts itself with the same arguments and returns. BeginInvoke does
			// not wait, so the transfer thread is not held by the UI.
			if(InvokeRequired)
			{
				BeginInvoke(new QueueEventHandler(downloadManager_QueueAdded), new object[] {queue});
				return;
			}
			// A queue entry that already has a row is ignored, so a repeated QueueAdded never
			// makes a second row.
			if(GetTransferRow(queue.ID) != null)
				return;
			// The cells are built in column order: title and size here, then progress, an empty
			// speed, and the status.
			Item item = new Item(new string[] {queue.Title, queue.Size});
			// Mono draws the rows as text only, so the progress cell carries its percent as text.
			ProgressSubItem progress = new ProgressSubItem(item, "0%");
			progress.Maximum = 100;
			progress.Value = 0;
			item.SubItems.Add(progress);
			// The speed cell stays empty until the first status change fills it.
			item.SubItems.Add("");
			item.SubItems.Add(queue.Status);
			item.Tag = queue;
			item.ToolTip = queue.Title;
			lvTransfers.Items.Add(item);
		}

		private void downloadManager_QueueRemoved(DownloadHandler.Queue queue)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new QueueEventHandler(downloadManager_QueueRemoved), new object[] {queue});
				return;
			}
			Item item = GetTransferRow(queue.ID);
			if(item != null)
				lvTransfers.Items.Remove(item);
			// Refreshing the pane afterwards means that removing the selected row leaves no
			// selection, and the pane switches to its inactive text.
			ShowTransferInfo();
		}

		private void downloadManager_OnDCCFileTransferStatusChange(object sender, DownloadManager.DCCFileTransferStatusChangeEventArgs e)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new DownloadManager.DCCFileTransferStatusChangeEventHandler(downloadManager_OnDCCFileTransferStatusChange), new object[] {sender, e});
				return;
			}
			Item item = GetTransferRow(e.TransferID);
			// A status for an ID without a row, such as one already removed, is dropped.
			if(item == null)
				return;
			item.Text = e.Title;
			// A null size keeps the size already shown.
			if(e.Size != null)
				item.SubItems[1].Text = e.Size;
			ProgressSubItem progress = (ProgressSubItem)item.SubItems[2];
			progress.Value = Math.Max(0, Math.Min(100, e.PercentCompleted));
			// The cell text follows the clamped value, so 42 shows as "42%".
			progress.Text = progress.Value + "%";
			item.SubItems[3].Text = e.Speed;
			item.SubItems[4].Text = e.StatusMessage;
			// The details pane follows the status only when the changed row is selected.
			if(item.Selected)
				ShowTransferInfo();
		}
		#endregion
	}
}
