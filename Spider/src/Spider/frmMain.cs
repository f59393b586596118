/*
 * Holds the program's entry point and the main window. Main checks the registration trial and then
 * asks for a valid profile before the window runs. The constructor creates the managers and pages
 * in a fixed order, each adding a tab. The pages list and the tab bar share indexes, so selecting,
 * closing and removing a tab all act on the page with the same index. Settings set the window
 * state and the Windows Run entry, and closing either hides the window in the tray or shuts down
 * networks and downloads.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using TabBarPlus;

namespace Spider
{
	/// <summary>
	/// The main window: creates the managers, joins their events to the pages and shows each page
	/// under a tab of the TabBar.
	/// </summary>
	public partial class frmMain : System.Windows.Forms.Form
	{
		#region Vars
		private SettingsManager settingsManager;
		private ProfileManager profileManager;

		/// <summary>
		/// Index i holds the page of tab i; AddPage and RemovePage change both together to keep
		/// them in step.
		/// </summary>
		private ArrayList pages = new ArrayList();
		/// <summary>
		/// Set only by mnuExit_Click, which both Exit items use, so that closing quits instead of
		/// going to the tray.
		/// </summary>
		private bool bExiting = false;

		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuFile;
		private System.Windows.Forms.MenuItem mnuProfile;
		private System.Windows.Forms.MenuItem mnuSettings;
		private System.Windows.Forms.MenuItem mnuExit;
		private System.Windows.Forms.NotifyIcon notifyIcon;
		private System.Windows.Forms.ContextMenu trayMenu;
		private System.Windows.Forms.MenuItem mnuTrayOpen;
		private System.Windows.Forms.MenuItem mnuTrayExit;
		private TabBarPlus.TabBar tabBar;
		private System.Windows.Forms.Panel pnlPages;
		private System.Windows.Forms.Panel pnlHome;
		private WelcomePane welcomePane;
		private System.ComponentModel.IContainer components;
		#endregion

		/// <summary>
		/// The licence and trial check comes first; an expired trial ends the program here.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Registration.Register register = new Registration.Register();
			if(register.IsTrialOver)
				return;

			frmMain form = new frmMain();
			// The whole form, managers included, is built before the profile is asked for; on
			// cancel it is disposed without ever running.
			if(!form.AskForProfile())
			{
				form.Dispose();
				return;
			}
			Application.Run(form);
		}

		public frmMain()
		{
			// Must come first: tabBar, pnlPages and pnlHome, which AddPage uses, are created here.
			InitializeComponent();

			settingsManager = new SettingsManager();
			profileManager = new ProfileManager();

			AddPage("Home", pnlHome);
			InitializeNetworks();

			// The order matters: InitializeSearch uses dbm and the bots, so the database and bots
			// are initialized before it.
			InitializeDatabase();

			InitializeBots();

			InitializeDownloads();

			InitializeFServes();

			InitializeSearch();

			InitializeHelp();

			InitializeJoins();
			// Each AddPage selected its own new tab, so the Home tab is selected again here.
			tabBar.SelectedTabIndex = 0;

			ApplySettings();
		}

		/// <summary>
		/// Nothing goes on without a valid profile: asks until one is given or the user gives up,
		/// before the window is shown.
		/// </summary>
		private bool AskForProfile()
		{
			// OK on a profile that is still invalid opens the dialog again; Cancel ends the loop
			// with false.
			while(!profileManager.Profile.IsValid)
			{
				if(!EditProfile())
					return false;
			}
			return true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Pages
		/// <summary>
		/// Adds a page under a new tab; the pages list runs parallel to the tabs.
		/// </summary>
		private void AddPage(string title, Control page)
		{
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			pnlPages.Controls.Add(page);
			pages.Add(page);
			tabBar.Tabs.Add(new Tab(title));
			tabBar.SelectedTabIndex = tabBar.Tabs.Count - 1;
		}

		private void tabBar_OnTabSelectionChange(object sender, EventArgs e)
		{
			// Only the page at the selected index is shown; an index of -1 hides them all.
			for(int i = 0; i < pages.Count; i++)
				((Control)pages[i]).Visible = (i == tabBar.SelectedTabIndex);
		}

		/// <summary>
		/// A click on a tab's close spot: a file server's browser tab closes; the fixed pages never
		/// do, so theirs is selected as a click on the rest of the tab is.
		/// </summary>
		private void tabBar_OnTabCloseButtonClicked(int index)
		{
			if(pages[index] is FServeBrowserPage)
				CloseFServeBrowser(index);
			else
				tabBar.SelectedTabIndex = index;
		}

		/// <summary>
		/// Takes a page away with its tab; the page to its left shows.
		/// </summary>
		private void RemovePage(int index)
		{
			Control page = (Control)pages[index];
			pages.RemoveAt(index);
			tabBar.Tabs.RemoveAt(index);
			pnlPages.Controls.Remove(page);
			page.Dispose();
			// The page to the left is selected; removing index 3 selects 2.
			tabBar.SelectedTabIndex = index - 1;
		}
		#endregion

		#region Profile and settings
		private bool EditProfile()
		{
			dlgProperties dlg = new dlgProperties(profileManager.Profile, "Profile");
			if(dlg.ShowDialog(this) != DialogResult.OK)
				return false;
			profileManager.SaveProfile();
			return true;
		}

		private void ApplySettings()
		{
			Settings settings = settingsManager.Settings;

			// Any value other than Maximized or Minimized gives a normal window.
			if(settings.StartUpSize == Settings.StartSize.Maximized)
				WindowState = FormWindowState.Maximized;
			else if(settings.StartUpSize == Settings.StartSize.Minimized)
				WindowState = FormWindowState.Minimized;
			else
				WindowState = FormWindowState.Normal;

			try
			{
				// CreateSubKey opens the current user's Run key, creating it if needed; Windows
				// starts the programs listed there at logon. Any registry error is swallowed by
				// the empty catch, and the window state above is still applied.
				RegistryKey run = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
				if(settings.StartWhenWindowsStarts)
					run.SetValue("Spider.NET", Application.ExecutablePath);
				else if(run.GetValue("Spider.NET") != null)
					run.DeleteValue("Spider.NET");
				run.Close();
			}
			catch{}
		}

		private void mnuProfile_Click(object sender, EventArgs e)
		{
			EditProfile();
		}

		private void mnuSettings_Click(object sender, EventArgs e)
		{
			dlgProperties dlg = new dlgProperties(settingsManager.Settings, "Settings");
			if(dlg.ShowDialog(this) != DialogResult.OK)
				return;
			settingsManager.SaveSettings();
			ApplySettings();
			ApplyDownloadSettings();
		}
		#endregion

		#region Window and tray
		private void mnuExit_Click(object sender, EventArgs e)
		{
			// Set before Close so that frmMain_Closing quits instead of going to the tray.
			bExiting = true;
			Close();
		}

		private void frmMain_Closing(object sender, CancelEventArgs e)
		{
			// Cancelling keeps the form alive and hidden, and networks and downloads keep running.
			if(!bExiting && settingsManager.Settings.OnClose == Settings.WhenClosed.PlaceInTray)
			{
				e.Cancel = true;
				PlaceInTray();
				return;
			}
			CloseNetworks();

			CloseDownloads();

			// The icon is hidden and disposed so that it goes away with the program.
			notifyIcon.Visible = false;
			notifyIcon.Dispose();
		}

		private void frmMain_Resize(object sender, EventArgs e)
		{
			// Resize can fire inside InitializeComponent, before the constructor creates
			// settingsManager, hence the null check.
			if(WindowState == FormWindowState.Minimized && settingsManager != null && settingsManager.Settings.PlaceInTrayWhenMinimized)
				PlaceInTray();
		}

		private void PlaceInTray()
		{
			notifyIcon.Visible = true;
			Hide();
		}

		private void mnuTrayOpen_Click(object sender, EventArgs e)
		{
			Show();
			// The window may have gone to the tray by being minimized, so it is restored as well
			// as shown.
			if(WindowState == FormWindowState.Minimized)
				WindowState = FormWindowState.Normal;
			Activate();
			notifyIcon.Visible = false;
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuFile = new System.Windows.Forms.MenuItem();
			this.mnuProfile = new System.Windows.Forms.MenuItem();
			this.mnuSettings = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.trayMenu = new System.Windows.Forms.ContextMenu();
			this.mnuTrayOpen = new System.Windows.Forms.MenuItem();
			this.mnuTrayExit = new System.Windows.Forms.MenuItem();
			this.tabBar = new TabBarPlus.TabBar();
			this.pnlPages = new System.Windows.Forms.Panel();
			this.pnlHome = new System.Windows.Forms.Panel();
			this.welcomePane = new WelcomePane();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.mnuFile});
			this.mnuFile.Text = "&File";
			this.mnuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.mnuProfile, this.mnuSettings, this.mnuExit});
			this.mnuProfile.Text = "&Profile...";
			this.mnuProfile.Click += new System.EventHandler(this.mnuProfile_Click);
			this.mnuSettings.Text = "&Settings...";
			this.mnuSettings.Click += new System.EventHandler(this.mnuSettings_Click);
			this.mnuExit.Text = "E&xit";
			this.mnuExit.Click += new System.EventHandler(this.mnuExit_Click);
			// 
			// notifyIcon
			// 
			this.trayMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.mnuTrayOpen, this.mnuTrayExit});
			this.mnuTrayOpen.Text = "&Open";
			this.mnuTrayOpen.Click += new System.EventHandler(this.mnuTrayOpen_Click);
			this.mnuTrayExit.Text = "E&xit";
			this.mnuTrayExit.Click += new System.EventHandler(this.mnuExit_Click);
			this.notifyIcon.ContextMenu = this.trayMenu;
			this.notifyIcon.Icon = new System.Drawing.Icon(typeof(frmMain).Assembly.GetManifestResourceStream("Spider.Resources.Spider.ico"));
			this.notifyIcon.Text = "Spider.NET";
			this.notifyIcon.DoubleClick += new System.EventHandler(this.mnuTrayOpen_Click);
			// 
			// tabBar
			// 
			this.tabBar.Dock = System.Windows.Forms.DockStyle.Top;
			this.tabBar.Name = "tabBar";
			this.tabBar.Size = new System.Drawing.Size(792, 42);
			this.tabBar.OnTabSelectionChange += new System.EventHandler(this.tabBar_OnTabSelectionChange);
			this.tabBar.OnTabCloseButtonClicked += new TabBarPlus.TabCloseButtonClick(this.tabBar_OnTabCloseButtonClicked);
			// 
			// pnlPages
			// 
			this.pnlPages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlPages.Name = "pnlPages";
			// 
			// welcomePane
			// 
			this.welcomePane.Location = new System.Drawing.Point(8, 8);
			this.welcomePane.Name = "welcomePane";
			this.pnlHome.Controls.Add(this.welcomePane);
			this.pnlHome.Name = "pnlHome";
			// 
			// frmMain
			// 
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Controls.Add(this.pnlPages);
			this.Controls.Add(this.tabBar);
			this.Icon = this.notifyIcon.Icon;
			this.Menu = this.mainMenu;
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Spider.NET";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.frmMain_Closing);
			this.Resize += new System.EventHandler(this.frmMain_Resize);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
