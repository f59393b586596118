using System;
using System.Drawing;
using Xunit;

namespace Spider.Tests
{
	/// <summary>
	/// A file's type name and icon, which TransferInfoPane shows, through the shell32 call.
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
	}
}
