using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DownloadHandler;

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
		private System.Windows.Forms.ListView lvTransfers;
		private System.Windows.Forms.ColumnHeader colTitle;
		private System.Windows.Forms.ColumnHeader colSize;
		private System.Windows.Forms.ColumnHeader colProgress;
		private System.Windows.Forms.ColumnHeader colSpeed;
		private System.Windows.Forms.ColumnHeader colStatus;
		private System.Windows.Forms.Panel pnlTransferActions;
		private System.Windows.Forms.Button btnTransferStart;
		private System.Windows.Forms.Button btnTransferPause;
		private System.Windows.Forms.Button btnTransferCancel;
		private System.Windows.Forms.Button btnTransferCancelAll;
		private System.Windows.Forms.Button btnTransferClearCompleted;
		private System.Windows.Forms.Button btnTransferPreview;
		private System.Windows.Forms.Label lblTransferInfo;
		#endregion

		/// <summary>
		/// Creates the DownloadManager from the settings, joins its events to the page and loads
		/// the saved queue and history.
		/// </summary>
		private void InitializeDownloads()
		{
			Settings settings = settingsManager.Settings;
			downloadManager = new DownloadManager(settings.DownloadFolder, settings.MaxSimultaneousTransfers, settings.ReconnectionTimeout, settings.ConnectionTimeout, settings.RequestTimeout);

			InitializeTransfersPage();

			downloadManager.QueueAdded += new QueueEventHandler(downloadManager_QueueAdded);
			downloadManager.QueueRemoved += new QueueEventHandler(downloadManager_QueueRemoved);
			downloadManager.OnDCCFileTransferStatusChange += new DownloadManager.DCCFileTransferStatusChangeEventHandler(downloadManager_OnDCCFileTransferStatusChange);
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
			downloadManager.QueueAdded -= new QueueEventHandler(downloadManager_QueueAdded);
			downloadManager.QueueRemoved -= new QueueEventHandler(downloadManager_QueueRemoved);
			downloadManager.OnDCCFileTransferStatusChange -= new DownloadManager.DCCFileTransferStatusChangeEventHandler(downloadManager_OnDCCFileTransferStatusChange);
		}

		#region Transfers Page
		private void InitializeTransfersPage()
		{
			this.pnlTransfers = new System.Windows.Forms.Panel();
			this.lvTransfers = new System.Windows.Forms.ListView();
			this.colTitle = new System.Windows.Forms.ColumnHeader();
			this.colSize = new System.Windows.Forms.ColumnHeader();
			this.colProgress = new System.Windows.Forms.ColumnHeader();
			this.colSpeed = new System.Windows.Forms.ColumnHeader();
			this.colStatus = new System.Windows.Forms.ColumnHeader();
			this.pnlTransferActions = new System.Windows.Forms.Panel();
			this.btnTransferStart = new System.Windows.Forms.Button();
			this.btnTransferPause = new System.Windows.Forms.Button();
			this.btnTransferCancel = new System.Windows.Forms.Button();
			this.btnTransferCancelAll = new System.Windows.Forms.Button();
			this.btnTransferClearCompleted = new System.Windows.Forms.Button();
			this.btnTransferPreview = new System.Windows.Forms.Button();
			this.lblTransferInfo = new System.Windows.Forms.Label();
			this.pnlTransfers.SuspendLayout();
			this.pnlTransferActions.SuspendLayout();
			// 
			// colTitle .. colStatus
			// 
			this.colTitle.Text = "Title";
			this.colTitle.Width = 280;
			this.colSize.Text = "Size";
			this.colSize.Width = 80;
			this.colProgress.Text = "Progress";
			this.colProgress.Width = 70;
			this.colSpeed.Text = "Speed";
			this.colSpeed.Width = 90;
			this.colStatus.Text = "Status";
			this.colStatus.Width = 160;
			// 
			// lvTransfers
			// 
			this.lvTransfers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colTitle,
				this.colSize,
				this.colProgress,
				this.colSpeed,
				this.colStatus});
			this.lvTransfers.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvTransfers.FullRowSelect = true;
			this.lvTransfers.HideSelection = false;
			this.lvTransfers.Name = "lvTransfers";
			this.lvTransfers.View = System.Windows.Forms.View.Details;
			this.lvTransfers.SelectedIndexChanged += new System.EventHandler(this.lvTransfers_SelectedIndexChanged);
			// 
			// buttons
			// 
			this.btnTransferStart.Text = "Start";
			this.btnTransferStart.Click += new System.EventHandler(this.btnTransferStart_Click);
			this.btnTransferPause.Text = "Pause";
			this.btnTransferPause.Click += new System.EventHandler(this.btnTransferPause_Click);
			this.btnTransferCancel.Text = "Cancel";
			this.btnTransferCancel.Click += new System.EventHandler(this.btnTransferCancel_Click);
			this.btnTransferCancelAll.Text = "Cancel All";
			this.btnTransferCancelAll.Click += new System.EventHandler(this.btnTransferCancelAll_Click);
			this.btnTransferClearCompleted.Text = "Clear Completed";
			this.btnTransferClearCompleted.Click += new System.EventHandler(this.btnTransferClearCompleted_Click);
			this.btnTransferPreview.Text = "Preview";
			this.btnTransferPreview.Click += new System.EventHandler(this.btnTransferPreview_Click);
			Button[] buttons = new Button[] {this.btnTransferStart, this.btnTransferPause, this.btnTransferCancel, this.btnTransferCancelAll, this.btnTransferClearCompleted, this.btnTransferPreview};
			for(int i=0; i<buttons.Length; i++)
			{
				buttons[i].Location = new System.Drawing.Point(8, 8 + i*32);
				buttons[i].Size = new System.Drawing.Size(124, 26);
				buttons[i].FlatStyle = System.Windows.Forms.FlatStyle.System;
			}
			// 
			// lblTransferInfo
			// 
			this.lblTransferInfo.Location = new System.Drawing.Point(8, 8 + buttons.Length*32 + 8);
			this.lblTransferInfo.Size = new System.Drawing.Size(124, 200);
			this.lblTransferInfo.Name = "lblTransferInfo";
			// 
			// pnlTransferActions
			// 
			this.pnlTransferActions.Controls.AddRange(buttons);
			this.pnlTransferActions.Controls.Add(this.lblTransferInfo);
			this.pnlTransferActions.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlTransferActions.Name = "pnlTransferActions";
			this.pnlTransferActions.Width = 140;
			// 
			// pnlTransfers
			// 
			this.pnlTransfers.Controls.Add(this.lvTransfers);
			this.pnlTransfers.Controls.Add(this.pnlTransferActions);
			this.pnlTransfers.Name = "pnlTransfers";
			this.pnlTransferActions.ResumeLayout(false);
			this.pnlTransfers.ResumeLayout(false);
		}

		/// <summary>
		/// The row of a transfer id, or null.
		/// </summary>
		private ListViewItem GetTransferRow(int id)
		{
			foreach(ListViewItem item in lvTransfers.Items)
			{
				if((int)item.Tag == id)
					return item;
			}
			return null;
		}

		private void ShowTransferInfo()
		{
			if(lvTransfers.SelectedItems.Count == 0)
			{
				lblTransferInfo.Text = "";
				return;
			}
			ListViewItem item = lvTransfers.SelectedItems[0];
			int progress = 0;
			string percent = item.SubItems[2].Text, downloaded = "";
			downloadManager.GetTransferStatus((int)item.Tag, ref progress, ref percent, ref downloaded);
			lblTransferInfo.Text = item.Text + "\n\n" + item.SubItems[4].Text + "\n" + percent + "  " + downloaded + "\n" + item.SubItems[3].Text;
		}

		private void lvTransfers_SelectedIndexChanged(object sender, EventArgs e)
		{
			ShowTransferInfo();
		}
		#endregion

		#region Transfer actions
		private void btnTransferStart_Click(object sender, EventArgs e)
		{
			foreach(ListViewItem item in lvTransfers.SelectedItems)
				downloadManager.ResumeTransfer((int)item.Tag);
		}

		private void btnTransferPause_Click(object sender, EventArgs e)
		{
			foreach(ListViewItem item in lvTransfers.SelectedItems)
				downloadManager.PauseTransfer((int)item.Tag);
		}

		private void btnTransferCancel_Click(object sender, EventArgs e)
		{
			ArrayList ids = new ArrayList();
			foreach(ListViewItem item in lvTransfers.SelectedItems)
				ids.Add(item.Tag);
			foreach(int id in ids)
				downloadManager.CancelTransfer(id);
		}

		private void btnTransferCancelAll_Click(object sender, EventArgs e)
		{
			ArrayList ids = new ArrayList();
			foreach(ListViewItem item in lvTransfers.Items)
				ids.Add(item.Tag);
			foreach(int id in ids)
				downloadManager.CancelTransfer(id);
		}

		/// <summary>
		/// A finished transfer has already left the manager's list for the history, so its row
		/// goes here; the manager clears what it still holds.
		/// </summary>
		private void btnTransferClearCompleted_Click(object sender, EventArgs e)
		{
			downloadManager.ClearCompleted();
			for(int i=lvTransfers.Items.Count-1; i>=0; i--)
			{
				if(lvTransfers.Items[i].SubItems[4].Text == "Completed")
					lvTransfers.Items.RemoveAt(i);
			}
		}

		private void btnTransferPreview_Click(object sender, EventArgs e)
		{
			if(lvTransfers.SelectedItems.Count == 0)
				return;
			ListViewItem item = lvTransfers.SelectedItems[0];
			bool completed = item.SubItems[4].Text == "Completed" && downloadManager.History.GetHistoryFromID((int)item.Tag) != null;
			if(!downloadManager.OpenFile((int)item.Tag, completed))
				MessageBox.Show(this, "The file is not there yet.", "Preview", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
		#endregion

		#region DownloadManager events
		private void downloadManager_QueueAdded(DownloadHandler.Queue queue)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new QueueEventHandler(downloadManager_QueueAdded), new object[] {queue});
				return;
			}
			if(GetTransferRow(queue.ID) != null)
				return;
			ListViewItem item = new ListViewItem(new string[] {queue.Title, queue.Size, "0%", "", queue.Status});
			item.Tag = queue.ID;
			lvTransfers.Items.Add(item);
		}

		private void downloadManager_QueueRemoved(DownloadHandler.Queue queue)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new QueueEventHandler(downloadManager_QueueRemoved), new object[] {queue});
				return;
			}
			ListViewItem item = GetTransferRow(queue.ID);
			if(item != null)
				lvTransfers.Items.Remove(item);
			ShowTransferInfo();
		}

		private void downloadManager_OnDCCFileTransferStatusChange(object sender, DownloadManager.DCCFileTransferStatusChangeEventArgs e)
		{
			if(InvokeRequired)
			{
				BeginInvoke(new DownloadManager.DCCFileTransferStatusChangeEventHandler(downloadManager_OnDCCFileTransferStatusChange), new object[] {sender, e});
				return;
			}
			ListViewItem item = GetTransferRow(e.TransferID);
			if(item == null)
				return;
			item.Text = e.Title;
			if(e.Size != null)
				item.SubItems[1].Text = e.Size;
			item.SubItems[2].Text = e.Progress;
			item.SubItems[3].Text = e.Speed;
			item.SubItems[4].Text = e.StatusMessage;
			if(item.Selected)
				ShowTransferInfo();
		}
		#endregion
	}
}
