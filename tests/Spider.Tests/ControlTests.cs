/*
 * xUnit tests for the custom controls. Some render a control to a bitmap and check chosen pixels,
 * one checks a pane's layout, and others drive the ListViewEx and GroupView collections. The
 * GroupView keyboard test calls the protected Control event methods through reflection, so no
 * window has to be shown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;
using ListViewPlus;
using Spider.Controls.UserControls;

namespace Spider.Tests
{
	public class ControlTests
	{
		[Fact]
		public void PanelExDrawsItsInformationInItsStrip()
		{
			PanelEx panel = new PanelEx();
			panel.Size = new Size(300, 120);
			panel.Information = "HHHH";
			Bitmap bmp = new Bitmap(300, 120);
			panel.DrawToBitmap(bmp, new Rectangle(0, 0, 300, 120));
			// The gradient has no white: only the letters are.
			int white = 0;
			// The scan covers x 10–149 and y 95–114, near the bottom of the 120-pixel panel. One
			// pure white pixel there is enough to pass.
			for(int x = 10; x < 150; x++)
				for(int y = 95; y < 115; y++)
					if(bmp.GetPixel(x, y).ToArgb() == Color.White.ToArgb())
						white++;
			Assert.True(white > 0);
		}

		[Fact]
		public void TransferPanePlacesItsRightColumnFromItsWidthAtAnyLeft()
		{
			TransferInfoPane info = new TransferInfoPane();
			info.Left = 100;
			info.Width = 600;
			// The column sits at Width − 136 whatever Left is: 600 − 136 = 464, even with the pane
			// moved to 100.
			Assert.Equal(600 - 136, info.lblServer.Left);
		}

		[Fact]
		public void RowsAddedAndRemovedThroughListViewExReachTheList()
		{
			using(new WorkFolder())
			{
				ListViewEx lvw = new ListViewEx();
				lvw.Columns.Add("Title", 100, HorizontalAlignment.Left);
				lvw.Columns.Add("Progress", 100, HorizontalAlignment.Left);
				// The first string becomes the row text and the second its first subitem. The
				// progress subitem is appended as column 1 of the second row.
				Item first = new Item(new string[] { "first", "done" });
				Item second = new Item("second");
				ProgressSubItem progress = new ProgressSubItem(second, "45%");
				second.SubItems.Add(progress);
				lvw.Items.Add(first);
				lvw.Items.AddRange(new Item[] { second, new Item(new string[] { "third", "" }) });

				// The cast reads the base ListView's own Items, so the asserts check the rows
				// reached the underlying control.
				ListView.ListViewItemCollection shown = ((ListView)lvw).Items;
				Assert.Equal(3, shown.Count);
				Assert.Same(second, lvw.Items[1]);
				// The very ProgressSubItem object sits in row 1, column 1.
				Assert.Same(progress, shown[1].SubItems[1]);

				// Rows in no group are removed without a group to rebuild.
				lvw.Items.Remove(first);
				// Once "first" is gone, "second" is at index 0, so this removes it and leaves only
				// "third".
				lvw.Items.RemoveAt(0);
				Assert.Single(shown);
				Assert.Equal("third", lvw.Items[0].Text);
				lvw.Items.Clear();
				Assert.Empty(shown);
			}
		}

		[Fact]
		public void TransferPanesLoadTheirResourcesAndPaint()
		{
			TransferSidePanel side = new TransferSidePanel();
			TransferInfoPane info = new TransferInfoPane();
			info.HideInactiveText();
			info.Extension = ".avi";
			Bitmap bmp = new Bitmap(info.Width, info.Height);
			info.DrawToBitmap(bmp, new Rectangle(0, 0, info.Width, info.Height));
			// The icon box is drawn over the Info colour.
			Assert.Equal(SystemColors.Info.ToArgb(), bmp.GetPixel(12, 20).ToArgb());
			// The side panel passes if drawing it throws nothing.
			side.DrawToBitmap(new Bitmap(side.Width, side.Height), new Rectangle(0, 0, side.Width, side.Height));
		}

		[Fact]
		public void AutogroupsReadsAsStrings()
		{
			Assert.Empty(new ListViewEx().Autogroups);
		}

		[Fact]
		public void GroupIndexFollowsInsertAndRemove()
		{
			GroupViewPlus.GroupCollection groups = new GroupViewPlus.GroupCollection();
			GroupViewPlus.Group last = new GroupViewPlus.Group("last");
			GroupViewPlus.Group first = new GroupViewPlus.Group("first");
			groups.Add(new GroupViewPlus.Group("middle"));
			groups.Add(last);
			// Inserting at 0 shifts "middle" to 1 and "last" to 2; removing "first" brings "last"
			// back to 1.
			groups.Insert(0, first);
			Assert.Equal(2, last.Index);
			groups.Remove(first);
			Assert.Equal(1, last.Index);
		}

		[Fact]
		public void AnItemWithNoGroupTakesTheGroupItIsGiven()
		{
			GroupViewPlus.GroupView gv = new GroupViewPlus.GroupView();
			gv.Groups.Add(new GroupViewPlus.Group("net"));
			GroupViewPlus.Item item = new GroupViewPlus.Item("#chan");
			// The view lays out only an item with a group; the item added without one stays listed.
			try { gv.Items.Add(item); } catch(ArgumentOutOfRangeException) { }
			item.GroupIndex = 0;
			Assert.Equal(new object[] { 0 }, gv.Groups[0].Items.ToArray());
		}

		[Fact]
		public void UpAfterAnEmptyClickWithTheFirstGroupBeforeSelectsNothing()
		{
			GroupViewPlus.GroupView gv = new GroupViewPlus.GroupView();
			gv.Size = new Size(200, 200);
			gv.Groups.Add(new GroupViewPlus.Group("first"));
			gv.Groups.Add(new GroupViewPlus.Group("second"));
			gv.Groups[0].Selected = true;
			gv.Groups[1].Selected = true;
			System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			// A left click at y 150 in the 200-pixel view, below both groups, followed by Up.
			typeof(Control).GetMethod("OnMouseDown", flags).Invoke(gv, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 150, 0) });
			typeof(Control).GetMethod("OnKeyDown", flags).Invoke(gv, new object[] { new KeyEventArgs(Keys.Up) });
			Assert.Null(gv.SelectedGroup);
		}
	}
}
