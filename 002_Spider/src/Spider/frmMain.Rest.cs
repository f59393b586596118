using System;
using System.Windows.Forms;
using Spider.Components;

namespace Spider
{
	/// <summary>
	/// The version check: at start when the settings ask for it, and from the Help menu, where
	/// the answer is shown also when there is no newer version.
	/// </summary>
	public partial class frmMain
	{
		#region Vars
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuCheckForNewVersion;
		#endregion

		private void InitializeRest()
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
	}
}
