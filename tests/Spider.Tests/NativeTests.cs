using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ListViewPlus;

namespace Spider.Tests
{
	/// <summary>
	/// The Windows calls that go to the native stand-in (stubs/win32) under Mono.
	/// </summary>
	public class NativeTests
	{
		[Fact]
		public void FileInformationGivesTheTypeNameAndAnIconMonoCanDraw()
		{
			string strTypeName, strDisplayName;
			Icon iIcon;
			APIFunctions.GetFileInformation("Movies\\movie.avi", true, out strTypeName, out strDisplayName, out iIcon);
			Assert.Equal("AVI File", strTypeName);
			Assert.Equal("movie.avi", strDisplayName);
			Assert.Equal(new Size(16, 16), iIcon.Size);

			Icon iLarge = APIFunctions.GetFileIcon("readme", false);
			using(Bitmap bmp = new Bitmap(48, 48))
			using(Graphics g = Graphics.FromImage(bmp))
				g.DrawIcon(iLarge, new Rectangle(0, 0, 48, 48));
			Assert.Equal(new Size(32, 32), iLarge.Size);
		}

		[Fact]
		public void PlaySoundAnswersAsWindowsDoes()
		{
			Assert.False(SoundHandler.PlaySound("/no/such/sound.wav", 0, SoundHandler.Flags.SND_FILENAME | SoundHandler.Flags.SND_NODEFAULT | SoundHandler.Flags.SND_ASYNC));
			Assert.True(SoundHandler.PlaySound("/no/such/sound.wav", 0, SoundHandler.Flags.SND_FILENAME | SoundHandler.Flags.SND_ASYNC));
		}

		[Fact]
		public void NoItemIsHotWithoutANativeListView()
		{
			ListViewEx lvw = new ListViewEx();
			lvw.Columns.Add("Title", 100, HorizontalAlignment.Left);
			lvw.Items.Add(new Item("first"));
			lvw.CreateControl();
			Assert.Equal(-1, lvw.GetHoverItemIndex());
			lvw.ShowInGroups = true;
			Assert.False(lvw.ShowInGroups);
		}
	}
}
