using System;
using System.IO;
using Xunit;
using Registration.Forms;

namespace Spider.Tests
{
	public class StartTests
	{
		[Fact]
		public void TrialDialogEndsTrialLongPastAndKeepsRecentOne()
		{
			Assert.True(new frmTrailNotification(DateTime.Now.AddDays(-400), "AAAA-BBBB-CCCC").TrialOver);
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
				Assert.False(profile.IsValid);

				manager.SaveProfile();
				Assert.NotEqual("", profile.GUID);
				Assert.True(profile.IsValid);
				Assert.True(new ProfileManager().Profile.IsValid);
			}
		}
	}
}
