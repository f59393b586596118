/*
 * Hosts a TabPane in a 20-pixel top row, and draws two scroll arrows beside it and the selected
 * tab's title below it. Both controls share one TabCollection, and each subscribes to its add and
 * remove events. The pane lays out the tabs and reports clicks back through ChangeSelection and
 * TabCloseButtonClicked, while this control keeps the selected index and raises the public events.
 * When FitAllOnPane is false, the arrows move the pane's ScrollPosition in 120-pixel steps.
 */
using System;    
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace TabBarPlus
{
	public class TabBar : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The pane draws this same collection instance, so adding or removing a tab here updates
		/// both controls through the collection's events.
		/// </summary>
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
				// The pane was built while imagelist was still null, so every new list has to be
				// pushed to it here.
				SetImageList();
			}
		}

		public int SelectedTabIndex
		{
			get{return intSelectedTabIndex;}
			set
			{
				// Clears every tab's Selected flag before marking the new one, unlike
				// ChangeSelection, which only records an index the pane has already flagged.
				MakeTabSelection(value);
			}
		}

		public int CloseImageIndex
		{
			get{return intCloseImageIndex;}
			set
			{
				intCloseImageIndex = value;
				SetCloseImageIndex();
			}
		}

		public bool FitAllOnPane
		{
			get{return bFitAllOnPane;}
			set 
			{
				bFitAllOnPane = value;
				Invalidate();
				if (tabpane != null)
				{
					tabpane.FitAllOnPane = value;
				}
			}
		}

		public TabBar()
		{
			InitializeComponent();
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);

			XPSelectionFill = Color.FromArgb(78,198,214,239);
			XPSelectionFillDark = Color.FromArgb(100,151,180,225);
			XPSelectionBorder = Color.FromArgb(49,106,197);
			BackColor = Color.FromArgb(90, 125, 222);

			intSelectedTabIndex = -1;
			intCloseImageIndex = -1;

			// The pane subscribes first, so it has counted a tab's width before the arrows are set.
			tabs = new TabCollection();
			tabpane = new TabPane(tabs, imagelist, bFitAllOnPane);
			tabpane.Location = new Point(0, 0);
			Controls.Add(tabpane);
			tabs.OnTabAdded += new TabEventHandler(tabs_OnTabAdded);
			tabs.OnTabRemoved += new TabEventHandler(tabs_OnTabRemoved);

			// Size is set before the handler is attached, and the handler is then called directly,
			// so the pane and arrow rectangles start out fitted to 300 by 42.
			Size = new Size(300, 42);
			SizeChanged += new EventHandler(TabBar_SizeChanged);
			TabBar_SizeChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// The pane spans the top row less the arrows' room; the title of the selected tab shows
		/// below it. The arrows follow the pane's new width.
		/// </summary>
		private void TabBar_SizeChanged(object sender, EventArgs e)
		{
			// At the default width of 300 the pane is 270 wide and the arrows start at x 273 and
			// 287, in the 30 pixels to its right.
			tabpane.Size = new Size(Math.Max(0, Width - 30), 20);
			arrow1Rect = new Rectangle(Width - 27, 3, 9, 14);
			arrow2Rect = new Rectangle(Width - 13, 3, 9, 14);
			if (!bFitAllOnPane)
				AdjustArrows();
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

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint (e);
			Graphics g = e.Graphics;

			DrawSeperator(g);

			if (!bFitAllOnPane)
			{
				Arrows(g);
			}

			// The title goes at y 23, below the 20-pixel pane, in the part of the control the pane
			// does not cover.
			if (SelectedTabIndex != -1 && SelectedTabIndex < tabs.Count)
			{
				using(Font font = new Font("Tahoma",9f,FontStyle.Bold))
				using(SolidBrush brush = new SolidBrush(Color.White))
					g.DrawString(tabs[SelectedTabIndex].Text,
						font,
						brush,
						4,
						23);
			}
			else if(SelectedTabIndex >= tabs.Count)
			{
				intSelectedTabIndex = -1;	// out of range, so set it to -1, which means none selected
				if (OnTabSelectionChange != null)
					OnTabSelectionChange(this, new System.EventArgs());
			}
		}

		private void DrawSeperator(Graphics g)
		{
		}

		/// <summary>
		/// The white box and blue outline appear only when an arrow is both under the pointer and
		/// clickable. Each arrow shape is drawn after its box so that it stays on top.
		/// </summary>
		private void Arrows(Graphics g)
		{
			if (arrow1Highlighted && arrow1Clickable)
			{
				g.FillRectangle(Brushes.White, arrow1Rect);
				using(Pen pen = new Pen(XPSelectionBorder))
					g.DrawRectangle(pen, arrow1Rect);
			}

			DrawArrow1(g);

			if (arrow2Highlighted && arrow2Clickable)
			{
				g.FillRectangle(Brushes.White, arrow2Rect);
				using(Pen pen = new Pen(XPSelectionBorder))
					g.DrawRectangle(pen, arrow2Rect);
			}

			DrawArrow2(g);
		}

		/// <summary>
		/// Fills a right-pointing triangle with its base at x Width-10 from y 5 to 15 and its tip
		/// at (Width-5, 10), inside arrow2Rect. It is black on the hover box and white otherwise.
		/// </summary>
		private void DrawArrow2(Graphics g)
		{			
			Color bcolor = Color.Black;
			Color wcolor = Color.White;
			Brush brush;

			if (arrow2Highlighted && arrow2Clickable)
			{
				brush = new SolidBrush(bcolor);
			}
			else
			{
				brush = new SolidBrush(wcolor);
			}

			GraphicsPath graph = new GraphicsPath();

			float cx=Width-10;
			float cy=5;
			float width = 5;
			
			graph.AddLine(cx, cy, cx+width, cy+width);
			graph.AddLine(cx+width, cy+width, cx, (width*2)+cy);
            
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.FillPath(brush, graph);
			brush.Dispose();
			graph.Dispose();
		}

		/// <summary>
		/// Mirrors DrawArrow2: the base is at x Width-20 and the tip at (Width-25, 10), pointing
		/// left inside arrow1Rect.
		/// </summary>
		private void DrawArrow1(Graphics g)
		{			
			Color bcolor = Color.Black;
			Color wcolor = Color.White;
			Brush brush;

			if (arrow1Highlighted && arrow1Clickable)
			{
				brush = new SolidBrush(bcolor);
			}
			else
			{
				brush = new SolidBrush(wcolor);
			}

			GraphicsPath graph = new GraphicsPath();

			float cx=Width-20;
			float cy=5;
			float width = 5;

			graph.AddLine(cx,cy, cx,cy+(width*2));
			graph.AddLine(cx,cy+(width*2), cx-width, width+cy);

			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.FillPath(brush, graph);
			brush.Dispose();
			graph.Dispose();

		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
			if (!bFitAllOnPane)
			{
				arrow1Highlighted=false;
				arrow2Highlighted=false;
				Invalidate();
			}
		}
 
		/// <summary>
		/// Mouse events reach this control only where the child pane does not cover it, which is
		/// the arrow column and the title strip below.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			if (!bFitAllOnPane)
			{
				if (arrow1Rect.Contains(e.X, e.Y))
				{
					arrow1Highlighted = true;
				}
				else if (arrow2Rect.Contains(e.X, e.Y))
				{
					arrow2Highlighted = true;
				}
				else
				{
					arrow1Highlighted=false;
					arrow2Highlighted=false;
				}
				Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);
			if (!bFitAllOnPane)
			{
				if (arrow1Rect.Contains(e.X,e.Y))
				{
					// GoBack clamps the position at -1 by itself, so a click at the start leaves
					// the position at -1.
					GoBack();
				}
				else if (arrow2Rect.Contains(e.X,e.Y) && arrow2Clickable)
				{
					GoForward();
				}
			}
		}

		/// <summary>
		/// Advances by 120 while a full step still leaves tab content past the right edge, and
		/// otherwise jumps to the end. With TabWidths 600, pane width 270, 5 tabs and position 240,
		/// the sum 240+120+270 is not below 600, so the position becomes 600-(270-10) = 340.
		/// </summary>
		private void GoForward()
		{
			if ((tabpane.ScrollPosition+120)+tabpane.Width < tabpane.TabWidths)
			{
				tabpane.ScrollPosition+=120;
			}
			else
			{
				int offset = tabpane.TabWidths - (tabpane.Width - (tabpane.Tabs.Count*2));
				tabpane.ScrollPosition = offset;
			}

			tabpane.AdjustTabs();
			AdjustArrows();
		}

		/// <summary>
		/// Steps back by 120 while the result stays at 0 or more, and otherwise settles at -1. From
		/// 100 the result would be -20, so the position becomes -1, and AdjustArrows then disables
		/// the back arrow because the position is not above 0.
		/// </summary>
		private void GoBack()
		{
			if ((tabpane.ScrollPosition-120) > -1)
			{
				tabpane.ScrollPosition-=120;
			}
			else
			{
				tabpane.ScrollPosition=-1;
			}

			tabpane.AdjustTabs();
			AdjustArrows();
		}

		/// <summary>
		/// Forward stays usable while the position plus the pane width does not exceed TabWidths,
		/// and back is usable only while the position is above 0. With TabWidths 600 and a width of
		/// 270, forward turns off once the position passes 330.
		/// </summary>
		private void AdjustArrows()
		{
			if ((tabpane.ScrollPosition+tabpane.Width)>tabpane.TabWidths)
				arrow2Clickable=false;
			else
				arrow2Clickable=true;
			if (tabpane.ScrollPosition > 0)
				arrow1Clickable = true;
			else
				arrow1Clickable = false;
		}

		private void InitializeComponent()
		{
			components = new Container();
		}
		private void tabs_OnTabAdded(int index)
		{
			if (!bFitAllOnPane)
				AdjustArrows();
		}

		private void tabs_OnTabRemoved(int index)
		{
			if (!bFitAllOnPane)
				AdjustArrows();
		}

		private void SetImageList()
		{
			tabpane.ImageList = imagelist;
		}

		/// <summary>
		/// call this method from the Tab Plane
		/// </summary>
		/// <param name="tabindex"></param>
		public void TabCloseButtonClicked(int tabindex)
		{
			// Only the index is forwarded; removing the tab is left to the handler.
			if (OnTabCloseButtonClicked != null)
			{
				OnTabCloseButtonClicked(tabindex);
			}
		}

		private void MakeTabSelection(int index)
		{
			foreach (Tab tab in tabs)
			{
				if (tab.Selected)
				{
					tab.Selected=false;
				}
			}

			tabs[index].Selected = true;
			intSelectedTabIndex = index;
			if (OnTabSelectionChange != null)
				OnTabSelectionChange(this, new System.EventArgs());
			Invalidate(true);
		}

		/// <summary>
		/// The pane calls this after it has already set the tabs' Selected flags, so this method
		/// only stores the index (-1 for none), notifies listeners and repaints. An index past the
		/// end is reset later in OnPaint.
		/// </summary>
		public void ChangeSelection(int tabindex)
		{
			intSelectedTabIndex = tabindex;
			if (OnTabSelectionChange != null)
				OnTabSelectionChange(this, new System.EventArgs());
			Invalidate(true);
		}

		private void SetCloseImageIndex()
		{
			if (tabpane != null)
			{
				tabpane.intCloseImageIndex = intCloseImageIndex;
			}
		}

		public event TabCloseButtonClick OnTabCloseButtonClicked;
		public event EventHandler OnTabSelectionChange;

		private bool bFitAllOnPane;
		private int intCloseImageIndex;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		private System.Drawing.Color XPSelectionFill;
		private System.Drawing.Color XPSelectionFillDark;
		private System.Drawing.Color XPSelectionBorder;
		private System.Drawing.Rectangle arrow1Rect;
		private System.Drawing.Rectangle arrow2Rect;
		/// <summary>
		/// The Highlighted flags follow the pointer, while the Clickable flags are set by
		/// AdjustArrows from the scroll state.
		/// </summary>
		private bool arrow1Highlighted;
		private bool arrow2Highlighted;
		private bool arrow1Clickable;
		private bool arrow2Clickable;
		private System.Windows.Forms.ImageList imagelist;
		private TabPane tabpane;
		private TabCollection tabs;
		private int intSelectedTabIndex;
	}
}
