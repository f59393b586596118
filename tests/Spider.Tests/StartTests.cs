/*
 * Drives the program's start-up pieces in-process: the trial dialog, the settings and profile
 * stores, and the main window built without being shown, each inside a fresh WorkFolder. Private
 * members of the window are reached by reflection. Modal properties dialogs are driven from a
 * WinForms timer that ticks inside their message loop, using fields that Edit sets before the menu
 * click.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Registration.Forms;
using TabBarPlus;
using FserveHandler;

namespace Spider.Tests
{
	public class StartTests
	{
		[Fact]
		public void TrialDialogEndsTrialLongPastAndKeepsRecentOne()
		{
			Assert.True(new frmTrailNotification(DateTime.Now.AddDays(-400), "AAAA-BBBB-CCCC").TrialOver);
			// A start date three days ahead is also asserted to end the trial; only the date two
			// days back keeps it running.
			Assert.True(new frmTrailNotification(DateTime.Now.AddDays(3), "AAAA-BBBB-CCCC").TrialOver);
			Assert.False(new frmTrailNotification(DateTime.Now.AddDays(-2), "AAAA-BBBB-CCCC").TrialOver);
		}

		[Fact]
		public void SettingsAreSavedAndReadBack()
		{
			using(new WorkFolder())
			{
				SettingsManager first = new SettingsManager();
				first.Settings.MaxSimultaneousTransfers = 7;
				first.Settings.OnClose = Settings.WhenClosed.Shutdown;
				first.SaveSettings();

				// A new manager can only get these values from what SaveSettings wrote to the work
				// folder.
				SettingsManager second = new SettingsManager();
				Assert.Equal(7, second.Settings.MaxSimultaneousTransfers);
				Assert.Equal(Settings.WhenClosed.Shutdown, second.Settings.OnClose);
			}
		}

		[Fact]
		public void ProfileGetsGuidOnSaveAndIsValidOnlyWhenComplete()
		{
			using(new WorkFolder())
			{
				Directory.CreateDirectory("Data");
				ProfileManager manager = new ProfileManager();
				Profile profile = manager.Profile;
				profile.UserName = "tester";
				profile.DefaultNickName = "tester";
				profile.NickNames = new string[] { "tester", "tester_" };
				profile.EmailAddress = "tester@localhost";
				// All fields are filled, yet the profile becomes valid and gets a non-empty GUID
				// only with SaveProfile.
				Assert.False(profile.IsValid);

				manager.SaveProfile();
				Assert.NotEqual("", profile.GUID);
				Assert.True(profile.IsValid);
				Assert.True(new ProfileManager().Profile.IsValid);
			}
		}

		private static object Field(object o, string name)
		{
			// Reads a private instance field by name; a wrong name makes GetField return null and
			// GetValue throw.
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		private string strProperty;
		private object objValue;
		private string strButton;

		/// <summary>
		/// Runs in the properties dialog's modal loop: edits one property as the grid does, then
		/// clicks the button.
		/// </summary>
		private void EditInDialog(object sender, EventArgs e)
		{
			foreach(Form f in Application.OpenForms)
			{
				// Ticks before the dialog opens do nothing; the first tick that finds it stops the
				// timer, so the edit happens once.
				if(!(f is dlgProperties))
					continue;
				((System.Windows.Forms.Timer)sender).Stop();
				object selected = ((PropertyGrid)Field(f, "propertyGrid")).SelectedObject;
				// Writes through the property descriptor, as the grid does for an edit;
				// strProperty must name a property of the selected object.
				TypeDescriptor.GetProperties(selected)[strProperty].SetValue(selected, objValue);
				((Button)Field(f, strButton)).PerformClick();
				return;
			}
		}

		private void Edit(frmMain form, string menu, string property, object value, string button)
		{
			strProperty = property;
			objValue = value;
			strButton = button;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += new EventHandler(EditInDialog);
			// The timer starts before the menu click because PerformClick returns only after the
			// modal dialog closes; the dialog's own loop delivers the ticks.
			timer.Start();
			((MenuItem)Field(form, menu)).PerformClick();
			timer.Stop();
		}

		/// <summary>
		/// The main window as the program starts it, in the work folder, with no version check.
		/// </summary>
		internal static frmMain StartWindow()
		{
			// Settings are saved before frmMain is built, with the version check off and downloads
			// under the work folder.
			WorkFolder.CopyDatabase();
			SettingsManager start = new SettingsManager();
			start.Settings.CheckForNewVersionOnStartUp = false;
			start.Settings.DownloadFolder = Path.Combine(Directory.GetCurrentDirectory(), "Downloads");
			start.SaveSettings();
			frmMain form = new frmMain();
			IntPtr handle = form.Handle;
			return form;
		}

		[Fact]
		public void CancelInPropertiesDialogLeavesProfileSettingsAndFilterAsTheyWere()
		{
			using(new WorkFolder())
			{
				frmMain form = StartWindow();
				try
				{
					Profile profile = ((ProfileManager)Field(form, "profileManager")).Profile;
					Settings settings = ((SettingsManager)Field(form, "settingsManager")).Settings;
					Filter filter = ((FilterManager)Field(form, "filterManager")).Filter;

					// Cancel edits leave the live profile, settings and filter unchanged, and a
					// fresh SettingsManager shows that nothing was saved.
					Edit(form, "mnuProfile", "Country", "Atlantis", "btnCancel");
					Edit(form, "mnuSettings", "CheckForNewVersionOnStartUp", true, "btnCancel");
					Edit(form, "mnuFilter", "FilterWords", new string[] {"movie"}, "btnCancel");
					Assert.Equal("", profile.Country);
					Assert.False(settings.CheckForNewVersionOnStartUp);
					Assert.Empty(filter.FilterWords);
					Assert.False(new SettingsManager().Settings.CheckForNewVersionOnStartUp);

					// OK applies the edit and writes it, so a new ProfileManager reads it back.
					Edit(form, "mnuProfile", "Country", "Atlantis", "btnOK");
					Assert.Equal("Atlantis", profile.Country);
					Assert.Equal("Atlantis", new ProfileManager().Profile.Country);
				}
				finally { form.Dispose(); }
			}
		}
	
		[Fact]
		public void ForwardArrowReachesATabBeyondTheMainWindowsTabBar()
		{
			using(new WorkFolder())
			{
				frmMain form = StartWindow();
				try
				{
					// The six pages fit; a browser tab is the seventh, past the pane's right edge.
					typeof(frmMain).GetMethod("AddPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { "FileStash", new Panel() });
					TabBar bar = (TabBar)Field(form, "tabBar");
					Control pane = bar.Controls[0];
					Assert.Equal(7, bar.Tabs.Count);
					Assert.True(bar.Tabs[6].Bounds.Right > pane.Width);

					// A left press 9 pixels in from the bar's right edge, sent to the bar itself,
					// hits the forward arrow and scrolls the seventh tab into the pane.
					typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { new MouseEventArgs(MouseButtons.Left, 1, bar.Width - 9, 8, 0) });
					Assert.True(bar.Tabs[6].Bounds.Right <= pane.Width);
				}
				finally { form.Dispose(); }
			}
		}

		private TabBar bar;
		private ArrayList browsers;

		private bool BrowserConnected()
		{
			return browsers.Count == 1 && ((FServeBrowser)browsers[0]).IsConnected;
		}

		/// <summary>
		/// A left click on the close spot, the right 20 pixels, of a tab.
		/// </summary>
		private void ClickClose(int index)
		{
			Rectangle tab = bar.Tabs[index].Bounds;
			// The press goes to the pane at 5 pixels in from the tab's right edge and 5 below its
			// top: Bounds with Right 300 and Y 0 give the point (295, 5).
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar.Controls[0], new object[] { new MouseEventArgs(MouseButtons.Left, 1, tab.Right - 5, tab.Y + 5, 0) });
		}

		[Fact]
		public void CloseSpotClosesABrowserTabAndItsSessionButOnlySelectsAFixedPage()
		{
			using(new WorkFolder())
			using(IrcPeer server = new IrcPeer())
			{
				frmMain form = StartWindow();
				try
				{
					bar = (TabBar)Field(form, "tabBar");
					browsers = (ArrayList)Field(form, "arrFServeBrowsers");
					form.OpenFServeBrowser("127.0.0.1", server.Port, "FileStash", "Local", "/ctcp FileStash files");
					server.Accept();
					JoinTests.PumpUntil(new JoinTests.Condition(BrowserConnected));
					Assert.Equal(7, bar.Tabs.Count);

					ClickClose(6);
					// Closing the browser tab sends quit to the peer, removes the tab, the page
					// and the browser, and selects tab 5.
					server.Expect("quit");
					Assert.Equal(6, bar.Tabs.Count);
					Assert.Equal(6, ((ArrayList)Field(form, "pages")).Count);
					Assert.Empty(browsers);
					Assert.Equal(5, bar.SelectedTabIndex);

					// Tab 0 is a fixed page, so its close spot only selects it.
					ClickClose(0);
					Assert.Equal(6, bar.Tabs.Count);
					Assert.Equal(0, bar.SelectedTabIndex);
				}
				finally { form.Dispose(); }
			}
		}
	}
}
