/*
 * Lays out, draws and hit-tests the tabs of a TabCollection shared with its parent TabBar. In fit
 * mode each tab gets an equal share of the width; otherwise tabs sit at fixed steps shifted left
 * by ScrollPosition, and TabWidths sums their widths for the bar's arrows. Mouse moves set each
 * tab's Highlighted flag and left clicks set its Selected flag. The outcome is reported through
 * the parent's ChangeSelection or TabCloseButtonClicked, and nothing is reported when the parent
 * is not a TabBar.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TabBarPlus
{
	public class TabPane : System.Windows.Forms.UserControl
	{
		private bool bFitAllOnPane;
		private System.Windows.Forms.ImageList imagelist;
		private TabCollection tabs;

		public TabCollection Tabs
		{
			get{return tabs;}
		}

		public ImageList ImageList
		{
			get{return imagelist;}
			set
			{
				imagelist = value;
			}
		}

		public bool FitAllOnPane
		{
			get{return bFitAllOnPane;}
			set
			{
				bFitAllOnPane = value;
				AdjustTabs();
			}
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// These semi-transparent fills (alpha 78 and 100) are painted over a tab after its text,
		/// so the text shows through tinted.
		/// </summary>
		private Color XPSelectionFill  = Color.FromArgb(78,198,214,239);
		private Color XPSelectionFillDark  = Color.FromArgb(100,151,180,225);
		private Color XPSelectionBorder = Color.FromArgb(49,106,197);
		private bool tabClicked = false;
		
		/// <summary>
		/// Set by TabBar; -1 hides the close image and gives its 20 pixels back to the text.
		/// </summary>
		public int intCloseImageIndex = -1;
		private int previous = -1;
		/// <summary>
		/// The sum of tab widths, without the 2-pixel gaps, starting from 1 in fit mode; TabBar
		/// compares it with ScrollPosition plus Width.
		/// </summary>
		public int TabWidths = 0;
		/// <summary>
		/// The number of pixels the scrolled layout is shifted left, written by TabBar's arrows.
		/// </summary>
		public int ScrollPosition = 0;
		

		public TabPane(TabCollection _tabs, ImageList ilist, bool fit)
		{
			InitializeComponent();
			SetStyle(ControlStyles.DoubleBuffer, true); // gets rid of nasty flicker
			SetStyle(ControlStyles.AllPaintingInWmPaint, true); // gets rid of nasty flicker
			SetStyle(ControlStyles.UserPaint, true); // gets rid of nasty flicker
			BackColor = SystemColors.Window;
			tabs = _tabs;
			tabs.OnTabAdded += new TabEventHandler(tabs_OnTabAdded);
			tabs.OnTabRemoved += new TabEventHandler(tabs_OnTabRemoved);
			imagelist = ilist;
			bFitAllOnPane = fit;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnSizeChanged(System.EventArgs e)
		{
			base.OnSizeChanged(e);
			AdjustTabs();
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint (e);
			Graphics g = e.Graphics;
			DrawTabs(g);
		}

		private void DrawSeperator(Graphics g)
		{
		}

		/// <summary>
		/// Picks one of four cases from Selected and Highlighted. Hovered tabs also get the close
		/// image at their right edge, and selected or hovered tabs get a border and a fill, darker
		/// when both flags are set. With an icon, the text starts 16 pixels further right and is
		/// skipped when its room is under 18 pixels.
		/// </summary>
		private void DrawTabs(Graphics g)
		{
			int textWidth;
			// One border pen and fill brush per paint, and one text brush per tab, disposed below.
			Pen border = new Pen(XPSelectionBorder);
			SolidBrush fill = new SolidBrush(XPSelectionFill);
			SolidBrush fillDark = new SolidBrush(XPSelectionFillDark);
			foreach (Tab tab in tabs)
			{
				SolidBrush text = new SolidBrush(tab.TextColor);
				// textWidth is the width left for text: the tab width less 18 for an icon and 20
				// for a close image. A 120-pixel tab with both gets 82.
				textWidth = tab.Bounds.Width - ((imagelist!=null && tab.ImageIndex!=-1)?18:0) - ((imagelist!=null && intCloseImageIndex!=-1)?20:0);
				
				if ( tab.Selected && !tab.Highlighted )			// if selected
				{
					if (imagelist!=null && tab.ImageIndex!=-1)
					{
						imagelist.Draw(g,tab.Bounds.X+2, 2, tab.ImageIndex);
						if (textWidth >= 18)
						{
							g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+18,tab.Bounds.Y+2);
						}
					}
					else
					{
						g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+2,tab.Bounds.Y+2);
					}
					g.DrawRectangle(border,tab.Bounds);
					g.FillRectangle(fill,tab.Bounds);
				}
				else if ( !tab.Selected && tab.Highlighted )		// if highlight
				{
					// draw close button
					if (imagelist!=null && intCloseImageIndex!=-1)
					{
						imagelist.Draw(g,tab.Bounds.X + tab.Bounds.Width - 18, 2, intCloseImageIndex);
					}

					if (imagelist!=null && tab.ImageIndex!=-1)
					{
						imagelist.Draw(g,tab.Bounds.X+2, 2, tab.ImageIndex);
						if (textWidth >= 18)
						{
							g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+18,tab.Bounds.Y+2);
						}
					}
					else
					{
						g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+2,tab.Bounds.Y+2);
					}
					g.DrawRectangle(border,tab.Bounds);
					g.FillRectangle(fill,tab.Bounds);
				}
				else if ( tab.Selected && tab.Highlighted )			// if highlighted and selected
				{
					// draw close button
					if (imagelist!=null && intCloseImageIndex!=-1)
					{
						imagelist.Draw(g,tab.Bounds.X + tab.Bounds.Width - 18, 2, intCloseImageIndex);
					}

					if (imagelist!=null && tab.ImageIndex!=-1)
					{
						imagelist.Draw(g,tab.Bounds.X+2, 2, tab.ImageIndex);
						if (textWidth >= 18)
						{
							g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+18,tab.Bounds.Y+2);
						}
					}
					else
					{
						g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+2,tab.Bounds.Y+2);
					}
					g.DrawRectangle(border,tab.Bounds);
					g.FillRectangle(fillDark,tab.Bounds);
				}
				else											// not selected and not highlighted
				{
					if (imagelist!=null && tab.ImageIndex!=-1)
					{
						imagelist.Draw(g,tab.Bounds.X+2, 2, tab.ImageIndex);
						if (textWidth >= 18)
						{
							g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+18,tab.Bounds.Y+2);
						}
					}
					else
					{
						g.DrawString(TruncateString(tab.Text, textWidth, tab.Font, g),tab.Font,text,tab.Bounds.X+2,tab.Bounds.Y+2);
					}
				}
				text.Dispose();
			}
			border.Dispose();
			fill.Dispose();
			fillDark.Dispose();
		}


		/// <summary>
		/// Returns s when it measures under width+6. Otherwise it replaces the last three
		/// characters with "..." and drops the character before the dots until the text measures at
		/// most width+4 or one character is left. "Document" becomes "Docum...", then "Docu...",
		/// and so on. Strings of three characters or fewer come back unchanged.
		/// </summary>
		protected string TruncateString(string s, int width, Font font, Graphics g)
		{
			int lbl_width = (int)g.MeasureString(s, font).Width;
			int length = s.Length;

			if (lbl_width < width + 6)
			{
				return s;
			}

			if (length > 3)
			{
				s = s.Substring(0,length-3) + "...";
				lbl_width = (int)g.MeasureString(s, font).Width;

				while (lbl_width > width + 2 + 2)
				{
					if (s.Length == 4)
						break;

					s = s.Remove(s.Length-4,1);
					lbl_width = (int)g.MeasureString(s, font).Width;
				}
			}

			return s;
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			foreach (Tab t in tabs)
			{
				t.Highlighted = false;
			}
			Invalidate();
		}

		/// <summary>
		/// The rightmost 20 pixels of a tab form its close zone, the same area OnMouseDown tests;
		/// here the hand cursor only marks it.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			foreach (Tab tab in tabs)
			{
				if (tab.Bounds.Contains(e.X,e.Y))
				{
					tab.Highlighted=true;
					Rectangle closeButtonBounds = new Rectangle(tab.Bounds.X + tab.Bounds.Width - 20, tab.Bounds.Y, 20, tab.Bounds.Height);
					if (closeButtonBounds.Contains(e.X,e.Y))
					{
						Cursor.Current = Cursors.Hand;
					}
					else
					{
						Cursor.Current = Cursors.Default;
					}
				}
				else
				{
					tab.Highlighted=false;
				}
			}
			Invalidate();
			base.OnMouseMove (e);
		}

		/// <summary>
		/// A left click deselects every tab it misses and selects the tab it hits. A click in a
		/// tab's close zone instead leaves that tab's flag alone and reports its Index to the bar.
		/// A click on empty space deselects all tabs and reports -1.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				int i=-1;
				foreach (Tab tab in tabs)
				{
					if (tab.Bounds.Contains(e.X,e.Y))
					{
						Rectangle closeRect = new Rectangle(tab.Bounds.X + tab.Bounds.Width - 20, tab.Bounds.Y, 20, tab.Bounds.Height);
						if (closeRect.Contains(e.X, e.Y))
						{
							i=tab.Index;
						}
						else
						{
							tab.Selected = true;
						}
					}
					else
					{
						tab.Selected = false;
					}
				}

				if (i != -1)
				{
					TabBar tabBar = Parent as TabBar;
					if (tabBar != null)
					{
						tabBar.TabCloseButtonClicked(i);
					}
				}
				else
				{
					MakeTabSelection();
				}
			}
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				Invalidate();
			}
			base.OnMouseUp (e);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

		/// <summary>
		/// Index records the tab's position in the collection. In scroll mode the new tab is placed
		/// as if every earlier tab had its width, so a third 120-pixel tab at position 0 lands at
		/// 2*120 + 2*2 = 244.
		/// </summary>
		private void tabs_OnTabAdded(int index)
		{
			tabs[index].Index = index;
			if (bFitAllOnPane)
			{
				AdjustTabs();
				tabs[index].OnTextChanged += new EventHandler(TabPane_OnTextChanged);
			}
			else
			{
				int xPos = (tabs.Count-1)*tabs[index].Width + ((tabs.Count-1)*2) - ScrollPosition;
				tabs[index].Offset(xPos,false);
				tabs[index].OnTextChanged += new EventHandler(TabPane_OnTextChanged);
				TabWidths += tabs[index].Width;
				Invalidate();
			}
		}

		/// <summary>
		/// Rebuilds positions and TabWidths from scratch, then reports whichever tab is still
		/// Selected, or -1, to the bar.
		/// </summary>
		private void tabs_OnTabRemoved(int index)
		{
			if (bFitAllOnPane)
			{
				AdjustTabs();
			}
			else
			{
				TabWidths = 0;
				for (int i=0;i<tabs.Count;i++)
				{
					int xPos = (i)*tabs[i].Width + ((i)*2) - ScrollPosition;
					tabs[i].Offset(xPos,true);
					TabWidths += tabs[i].Width;
				}
			}
			MakeTabSelection();
			Parent.Invalidate(true);
		}

		/// <summary>
		/// In fit mode each tab gets (Width - Count*2)/Count pixels, capped at 200, at x = running
		/// width + i*2 starting from 1. A 270-wide pane with 3 tabs gives 88 pixels each at x 1, 91
		/// and 181, and TabWidths ends at 265.
		/// </summary>
		public void AdjustTabs()
		{
			if (bFitAllOnPane)
			{
				if (Tabs.Count == 0)
				{
					return;
				}
				int width = Width;	// total width available....
				int newwidth = (width-(Tabs.Count*2)) / Tabs.Count; // total width available less space between each tab, divided by # of tabs

				TabWidths = 1; // width of tab pane
				for (int i=0;i<tabs.Count;i++)
				{
					if (newwidth >= 200){ newwidth = 200;}
					tabs[i].Bounds = new Rectangle(TabWidths+(i*2), 1, newwidth, 18);
					TabWidths+=tabs[i].Bounds.Width; // width of tab pane+width of this tab
				}
			}
			else
			{
				TabWidths = 0;
				for (int i=0;i<tabs.Count;i++)
				{
					// With 120-pixel tabs and position 240, tab 0 sits at -240 and tab 2 at 4,
					// making tab 2 the first one visible.
					int xPos = (i)*tabs[i].Width + ((i)*2) - ScrollPosition;
					tabs[i].Offset(xPos,true);
					TabWidths += tabs[i].Width;
				}
			}
			Invalidate();
		}

		/// <summary>
		/// If several tabs are flagged, the one last in the collection wins.
		/// </summary>
		private void MakeTabSelection()
		{
			int index = -1;	// again -1 selection means none!
			foreach (Tab tab in tabs)
			{
				if (tab.Selected)
				{
					index = tab.Index;
				}
			}

			TabBar tabBar = Parent as TabBar;
			if (tabBar != null)
			{
				tabBar.ChangeSelection(index);
			}
		}

		/// <summary>
		/// The parent draws the selected tab's title, so it repaints itself and its children when
		/// any tab's text changes.
		/// </summary>
		private void TabPane_OnTextChanged(object sender, EventArgs e)
		{
			if(Parent != null)
				Parent.Invalidate(true);
		}
	}
}
