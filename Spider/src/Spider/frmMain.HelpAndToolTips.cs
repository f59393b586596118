using System;
using System.Drawing;
using System.Windows.Forms;
using Spider.Components;
using ListViewPlus;
using ToolTipPlus;

namespace Spider
{
	/// <summary>
	/// The version check: at start when the settings ask for it, and from the Help menu, where
	/// the answer is shown also when there is no newer version. The list items' tool tips.
	/// </summary>
	public partial class frmMain
	{
		#region Vars
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuCheckForNewVersion;
		private ToolTipEx toolTipEx;
		private System.Windows.Forms.Timer tmrToolTip;
		private ListViewEx lstToolTip;
		private int intToolTipIndex = -1;
		#endregion

		private void InitializeHelp()
		{
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuCheckForNewVersion = new System.Windows.Forms.MenuItem();
			// 
			// mnuHelp
			// 
			this.mnuHelp.Text = "&Help";
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.mnuCheckForNewVersion});
			// 
			// mnuCheckForNewVersion
			// 
			this.mnuCheckForNewVersion.Text = "Check for &new version...";
			this.mnuCheckForNewVersion.Click += new System.EventHandler(this.mnuCheckForNewVersion_Click);
			this.mainMenu.MenuItems.Add(this.mnuHelp);

			if(settingsManager.Settings.CheckForNewVersionOnStartUp)
				new CheckForNewVersion(Application.ProductVersion);
		}

		private void mnuCheckForNewVersion_Click(object sender, EventArgs e)
		{
			new CheckForNewVersion(Application.ProductVersion, true);
		}
	
		#region Tool tips
		/// <summary>
		/// Shows an item's ToolTip in the one ToolTipEx of the window when the pointer has rested
		/// on the item of the list for the hover time, and hides it when the pointer leaves the
		/// item or the list. A timer restarted on each move stands for MouseHover, which comes
		/// only once until the pointer leaves the list.
		/// </summary>
		private void AttachToolTip(ListViewEx list)
		{
			if(this.toolTipEx == null)
			{
				this.toolTipEx = new ToolTipEx();
				this.toolTipEx.Visible = false;
				this.Controls.Add(this.toolTipEx);
				this.tmrToolTip = new System.Windows.Forms.Timer();
				this.tmrToolTip.Interval = SystemInformation.MouseHoverTime;
				this.tmrToolTip.Tick += new System.EventHandler(this.tmrToolTip_Tick);
			}
			list.MouseMove += new System.Windows.Forms.MouseEventHandler(this.list_MouseMove);
			list.MouseLeave += new System.EventHandler(this.list_MouseLeave);
		}

		/// <summary>
		/// The item under the pointer: the native hot item, or where there is none (Mono's list
		/// view is no native control) the item at the pointer; -1 for none.
		/// </summary>
		private int GetToolTipItemIndex(ListViewEx list)
		{
			int index = list.GetHoverItemIndex();
			if(index == -1)
			{
				Point pt = list.PointToClient(Cursor.Position);
				ListViewItem item = list.GetItemAt(pt.X, pt.Y);
				if(item != null)
					index = item.Index;
			}
			return index;
		}

		private void list_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			ListViewEx list = (ListViewEx)sender;
			if(this.intToolTipIndex != -1 && (list != this.lstToolTip || GetToolTipItemIndex(list) != this.intToolTipIndex))
			{
				this.toolTipEx.RemoveAll();
				this.intToolTipIndex = -1;
			}
			this.lstToolTip = list;
			this.tmrToolTip.Stop();
			this.tmrToolTip.Start();
		}

		private void list_MouseLeave(object sender, EventArgs e)
		{
			this.tmrToolTip.Stop();
			this.toolTipEx.RemoveAll();
			this.lstToolTip = null;
			this.intToolTipIndex = -1;
		}

		private void tmrToolTip_Tick(object sender, EventArgs e)
		{
			this.tmrToolTip.Stop();
			if(this.lstToolTip == null)
				return;
			int index = GetToolTipItemIndex(this.lstToolTip);
			if(index == -1 || index == this.intToolTipIndex || index >= this.lstToolTip.Items.Count)
				return;
			string strText = this.lstToolTip.Items[index].ToolTip;
			if(strText == null || strText == "")
				return;

			int width = 0, height = 0;
			this.toolTipEx.GetToolTipDimensions(strText, ref width, ref height);
			// Below and right of the pointer, in the window's coordinates: ToolTipEx stays a child
			// of the window where it cannot float (SetParent has no native window here).
			Point pt = this.PointToClient(Cursor.Position);
			this.toolTipEx.Bounds = new Rectangle(pt.X + 8, pt.Y + 16, width + 4, height + 4);
			this.toolTipEx.SetToolTipText(strText);
			this.toolTipEx.Show();
			this.toolTipEx.BringToFront();
			this.toolTipEx.Invalidate();
			this.intToolTipIndex = index;
		}
		#endregion
	}
}
