/*
 * Draws a scrollable vertical list of collapsible groups, with each group's items listed under its
 * header on an 18-pixel row grid, and handles mouse and arrow-key selection. Groups and items live
 * in two collections whose add and remove events are handled here to lay out rectangles; an item
 * names its group by GroupIndex, and each group's Items list holds item indexes in display order.
 * OnPaint first sets every group's Offset from the scroll bar and then places every item under its
 * group's current Y, so groups must be processed before items. Clicks and keys set Selected and
 * Expanded on groups and items, and the selection and expand events those objects raise come back
 * to handlers here. Those handlers track the current and previous selection, nudge the scroll bar
 * and recompute its range.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;

namespace GroupViewPlus
{
    /// <summary>
    /// Owner-drawn control; all drawing, hit testing and keyboard navigation are done here rather
    /// than by child controls, apart from the scroll bar.
    /// </summary>
    public class GroupView : System.Windows.Forms.Control
	{
		/// <summary>
		/// Tells whether previousSelectedIndex refers to a position in groups or in items.
		/// </summary>
		private enum SelectionType
		{
			GROUP, ITEM 
		}

		/// <summary>
		/// Groups in display order; a group's position here is the index used by items' GroupIndex.
		/// </summary>
		private GroupCollection groups;
		/// <summary>
		/// Flat list of every item across all groups; the positions stored in each group's Items
		/// list point into this collection.
		/// </summary>
		private ItemCollection items;

        /// <summary>
        /// The two corners of the diagonal background gradient, used only while XPBackground is
        /// true.
        /// </summary>
        private Color paneTopLeftColor = Color.FromArgb(122, 161, 230);
        private Color paneBottomRightColor = Color.FromArgb(99, 117, 214);
        private bool bXPBackground = false;

		public bool XPBackground
		{
			get { return bXPBackground; }
			// Invalidating makes the switch between gradient and plain background show at once.
			set
			{
				bXPBackground = value;
				Invalidate();
			}
		}

        /// <summary>
        /// Left and right ends of the horizontal gradient that fills each group header when
        /// ShowButtons is on.
        /// </summary>
        private Color _colorLeft = Color.White;
        private Color _colorRight = SystemColors.InactiveCaptionText;

		/// <summary>
		/// Child scroll bar; its Value is the pixel scroll position that OnPaint turns into group
		/// offsets.
		/// </summary>
		private VScrollBar vscroll;
        private Image upImage;
        private Image downImage;
        /// <summary>
        /// Pixels of this colour in the up and down images become transparent in SetBitmaps.
        /// </summary>
        private Color transparentColor = Color.Magenta;
        private ImageList imagelist;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// The same image objects as upImage and downImage, cast to Bitmap; drawn only while
        /// bitmapHotSpot is true, which needs both images set.
        /// </summary>
        private Bitmap downBitmap, upBitmap;
        private bool bitmapHotSpot;
        private bool useXpSelectionColors;
        /// <summary>
        /// Height seen by the last AdjustScrollBars call, used to pull the scroll position back
        /// when the control grows; 0 means no height recorded yet.
        /// </summary>
        private int previousheight = 0;

        /// <summary>
        /// The XP fill has alpha 78, so the row behind stays visible, while the border is opaque.
        /// </summary>
        private Color XPSelectionFill = Color.FromArgb(78, 198, 214, 239);
        private Color XPSelectionBorder = Color.FromArgb(49, 106, 197);
        private Color XPSelectionUnfocusedFill = Color.FromArgb(78, 234, 240, 249);
        private Color XPSelectionUnfocusedBorder = Color.FromArgb(149, 179, 225);

        private Color NormalSelectionFill = Color.FromArgb(49, 106, 197);
        private Color NormalSelectionUnfocusedFill = Color.FromArgb(236, 233, 216);

        /// <summary>
        /// Width taken by the scroll bar when it is shown and 0 when hidden; painting and hit tests
        /// subtract it so headers stop at the bar.
        /// </summary>
        private int vsize = 0;
        private bool showButtons;
        /// <summary>
        /// Current selection as an object and as an index; -1 and null mean none. At most one of a
        /// group or an item is selected, since each selection handler clears the other kind.
        /// </summary>
        private Item selectedItem;
        private Group selectedGroup;
        private int selectedItemIndex = -1;
        private int selectedGroupIndex = -1;
        /// <summary>
        /// The selection before the current one, kept by the selection handlers; arrow keys
        /// continue from it after a click on empty space has cleared the current selection.
        /// </summary>
        private int previousSelectedIndex = -1;
        private SelectionType previousSelectedType;
        private ToolTip gvToolTip;

        /// <summary>
        /// Switches group headers between full-width gradient buttons and plain title labels; this
        /// also widens the hit area for hover and click. The setter does not repaint.
        /// </summary>
        public bool ShowButtons
        {
            get
            {
                return showButtons;
            }

            set
            {
                showButtons = value;
            }
        }

        /// <summary>
        /// Replacing the tooltip drops the instance the constructor created.
        /// </summary>
        public ToolTip ToolTip
        {
            get
            {
                return gvToolTip;
            }

            set
            {
                gvToolTip = value;
            }
        }

        /// <summary>
        /// The arrow shown on a collapsed group. Setting it rebuilds the bitmaps only when the
        /// reference changes, and the value must be a Bitmap because SetBitmaps casts it.
        /// </summary>
        public System.Drawing.Image UpImage
        {        
            get
            {
                return upImage;
            }
        
            set
            {                
                if (upImage != value)
                {                    
                    upImage = value;                    
                    SetBitmaps();                    
                    Invalidate();         
                }                           
            }       
        
        }

        /// <summary>
        /// The arrow shown on an expanded group; same rules as UpImage.
        /// </summary>
        public System.Drawing.Image DownImage
        {        
            get
            {
                return downImage;
            }
        
            set
            {                
                if (downImage != value)
                {                    
                    downImage = value;                    
                    SetBitmaps();                    
                    Invalidate();         
                }                           
            }       
        
        }
        
        public GroupCollection Groups
        {
            get
            {
                return groups;
            }
        }

		public ItemCollection Items
		{
			get
			{
                return items;
			}
		}

		/// <summary>
		/// Item images are drawn only while this is set and the item's ImageIndex is not -1.
		/// </summary>
		public ImageList ImageList
		{
            get
            {
                return imagelist;
            }

            set
            {
                imagelist = value;
            }
		}

        /// <summary>
        /// True gives a translucent fill with a border and keeps the element's own text colour;
        /// false gives a solid fill with white text. The setter does not repaint.
        /// </summary>
        public bool UseXPSelectionColors
        {
            get
            {
                return useXpSelectionColors;
            }

            set
            {
                useXpSelectionColors = value;
            }
        }

        /// <summary>
        /// Kept by OnItemSelected; cleared when a group is selected or a click hits nothing.
        /// </summary>
        public Item SelectedItem
        {
            get
            {
                return selectedItem;
            }
        }

        /// <summary>
        /// Kept by GroupView_OnGroupSelected; cleared when an item is selected or a click hits
        /// nothing.
        /// </summary>
        public Group SelectedGroup
        {
            get
            {
                return selectedGroup;
            }
        }

		public GroupView()
		{
			InitializeComponent();

			// UserPaint and DoubleBuffer let OnPaint draw everything without flicker, ResizeRedraw
			// repaints the whole control on resize, and Selectable lets it take focus so arrow
			// keys reach OnKeyDown.
			SetStyle (ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);            
            SetStyle(ControlStyles.Selectable, true);

            // The collection events are hooked before anything can be added, so every group and
            // item that comes in gets laid out.
            groups = new GroupCollection();
            groups.GroupAdded += new CollectionChange(groups_Added);
            groups.GroupRemoved += new CollectionChange(groups_Deleted);

            items = new ItemCollection();
            items.ItemAdded += new ItemEventHandler(items_ItemAdded);
            items.ItemRemoved += new ItemEventHandler(items_ItemRemoved);

            gvToolTip = new ToolTip();
            this.BackColor = Color.White;

            // The scroll bar starts empty and hidden; AdjustScrollBars sizes it and shows it once
            // content is taller than the control.
            this.vscroll = new VScrollBar();
            this.vscroll.Parent = this;
            this.vscroll.Minimum = 0;
            this.vscroll.Maximum = 0;

            this.vscroll.Scroll += new ScrollEventHandler(vscroll_Scroll);
            this.vscroll.Hide();
            this.Controls.Add(this.vscroll);

		}

		/// <summary>
		/// Two passes: groups first, because each item's Y is taken from its group's Bounds.Y after
		/// that group's Offset has been set. Anything outside the range checks is marked not
		/// Visible, and OnMouseDown relies on that flag for items.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			Rectangle updateRect = e.ClipRectangle;

			int top = 0; // area of the whole scrollable canvas
			int bottom = top + this.Height;
            int itemsHeight = 0;

            for (int i = 0; i < groups.Count; i++)
            {
                // Offset is vscroll.Value minus itemsHeight, the running total of (Height - 18) for the
                // groups above. For example, with groups 54 and 36 high, the third group gets
                // Value - 54. It is assigned before this group's Bounds are read below.
                groups[i].Offset = vscroll.Value - itemsHeight;

                itemsHeight += groups[i].Height - 18; // aggregate the y => h of each group in the control

                // A group is drawn while its top is no more than one group height above 0 and
                // below Height plus one group height, so partly visible rows at either edge are
                // painted. For example, an 18-high group at Y -10 is drawn, and one at Y -30 is
                // hidden.
                if (groups[i].Bounds.Y >= top - groups[i].Bounds.Height)
                {
                    if (groups[i].Bounds.Y < bottom + groups[i].Bounds.Height)
                    {
                        if (showButtons)
                        {
                            // Button mode: the gradient spans from x 1 to the left edge of the
                            // scroll bar.
                            Rectangle r = new Rectangle(1, groups[i].Bounds.Y, Width - vsize - 1, groups[i].Bounds.Height);

                            LinearGradientBrush lgb = new LinearGradientBrush(r, _colorLeft, _colorRight, LinearGradientMode.Horizontal);
                            g.FillRectangle(lgb, r);
                            lgb.Dispose();

                            Brush bSoftEdge = new SolidBrush(SystemColors.ControlLight);
                            Brush bMediumEdge = new SolidBrush(SystemColors.ControlDark);

                            Pen pSoftEdge = new Pen(bSoftEdge, 1);
                            Pen pMediumEdge = new Pen(bMediumEdge, 1);

                            // Light top and left edges with dark right and bottom edges give the
                            // header a raised look.
                            g.DrawLine(pSoftEdge, 0, groups[i].Bounds.Y, Width - vsize - 2, groups[i].Bounds.Y);
                            g.DrawLine(pSoftEdge, 0, groups[i].Bounds.Y, 0, groups[i].Bounds.Y + groups[i].Bounds.Height);
                            g.DrawLine(pMediumEdge, Width - vsize, groups[i].Bounds.Y, Width - vsize, groups[i].Bounds.Y + groups[i].Bounds.Height);
                            g.DrawLine(pMediumEdge, 0, groups[i].Bounds.Y + groups[i].Bounds.Height, Width - vsize, groups[i].Bounds.Y + groups[i].Bounds.Height);

                            if (bitmapHotSpot)
                            {
                                // Expanded groups show the down image and collapsed ones the up
                                // image, placed 17 pixels in from the right edge, or from the
                                // scroll bar when it is shown.
                                if (groups[i].Expanded)
                                {
                                    g.DrawImageUnscaled(downBitmap, Width - 17 - vsize, groups[i].ImageBounds.Y+1);
                                }
                                else
                                {
                                    g.DrawImageUnscaled(upBitmap, Width - 17 - vsize, groups[i].ImageBounds.Y+1);
                                }
                            }

                            // In button mode no selection highlight is drawn, and the title starts
                            // at Bounds.X.
                            g.DrawString(TruncatedString(groups[i].Title, groups[i].LabelBounds.Width, groups[i].Font, g), groups[i].Font, new SolidBrush(groups[i].ForeColor), groups[i].Bounds.X, groups[i].LabelBounds.Y + 3);
                        }
                        else
                        {
                            groups[i].Visible = true;

                            if (bitmapHotSpot)
                            {
                                // In label mode the arrow sits at the left of the header, 2 pixels
                                // inside ImageBounds.
                                if (groups[i].Expanded)
                                {
                                    g.DrawImageUnscaled(downBitmap, groups[i].ImageBounds.X + 2, groups[i].ImageBounds.Y + 1);
                                }
                                else
                                {
                                    g.DrawImageUnscaled(upBitmap, groups[i].ImageBounds.X + 2, groups[i].ImageBounds.Y + 1);
                                }
                            }
                            if (groups[i].Selected)
                            {                             
                                if (useXpSelectionColors)
                                {
                                    // The highlight is 5 pixels wider than the label for padding;
                                    // the border is drawn 1 pixel smaller because DrawRectangle
                                    // covers width plus one pixels.
                                    g.FillRectangle(new SolidBrush(this.XPSelectionFill), groups[i].LabelBounds.X, groups[i].LabelBounds.Y, groups[i].LabelBounds.Width + 5, groups[i].LabelBounds.Height);
                                    g.DrawRectangle(new Pen(this.XPSelectionBorder), groups[i].LabelBounds.X, groups[i].LabelBounds.Y, groups[i].LabelBounds.Width + 5 - 1, groups[i].LabelBounds.Height - 1);
                                }
                                else
                                {
                                    g.FillRectangle(new SolidBrush(NormalSelectionFill), groups[i].LabelBounds.X, groups[i].LabelBounds.Y, groups[i].LabelBounds.Width + 5, groups[i].LabelBounds.Height);
                                }

                                // The selected title text is white on the solid non-XP fill.
                                g.DrawString(TruncatedString(groups[i].Title, groups[i].LabelBounds.Width, groups[i].Font, g), groups[i].Font, new SolidBrush(useXpSelectionColors ? groups[i].ForeColor : Color.White), groups[i].LabelBounds.X, groups[i].LabelBounds.Y + 2);
                            }
                            else
                            {
                                g.DrawString(TruncatedString(groups[i].Title, groups[i].LabelBounds.Width, groups[i].Font, g), groups[i].Font, new SolidBrush(groups[i].ForeColor), groups[i].LabelBounds.X, groups[i].LabelBounds.Y + 2);
                            }
                            
                        }   
                        
                        
                        // Skips the Visible = false below, which only groups outside the drawn
                        // range reach.
                        continue;
                    }                                        
                }
                groups[i].Visible = false;
            }            

			for(int i = 0; i < items.Count; i++)
			{
				// get each item
				int groupIndex = items[i].GroupIndex;
				// This is the value the group's Items list stores for the item; if it is not found
				// there, IndexOf gives -1 and the item lands on the group's own Y.
				int index = items[i].Index;

				// from the group collection, get the specfic item
				int itemIndex = groups[groupIndex].Items.IndexOf(index); // what position is the item on
				int groupY = groups[groupIndex].Bounds.Y; // get the group current y
				// The extra 18 skips the header row. For example, with group Y 40 and itemIndex 2,
				// Y is 40 + 36 + 18 = 94.
				int itemY = groupY + (itemIndex * 18) + 18; // calculate the item y, based on the group's y and the item's position
                // Set on every paint, so scrolling and expand or collapse move items without
                // rebuilding their rectangles.
                items[i].Yaxis = itemY;
                
                // The same in-range test as for groups, using the item's own height.
                if (items[i].Bounds.Y >= top - items[i].Bounds.Height)
                {
                    if (items[i].Bounds.Y < bottom + items[i].Bounds.Height)
                    {
                        // Items of a collapsed group are hidden even when their row is in range.
                        if (groups[items[i].GroupIndex].Expanded)
                        {
                            items[i].Visible = true;
                            if (items[i].ImageIndex != -1 && imagelist != null)
                            {
                                imagelist.Draw(g, items[i].ImageBounds.X, items[i].ImageBounds.Y + 2, items[i].ImageIndex);
                            }
                            else
                            {
                                // With no image drawn, LabelOffset takes the width of ImageBounds.
                                items[i].LabelOffset = items[i].ImageBounds.Width;
                            }
                            if (items[i].Selected)
                            {
                                // Labels 5 pixels wide or narrower are not drawn at all; the item
                                // stays marked Visible.
                                if (items[i].LabelBounds.Width <= 5) continue;

                                if (useXpSelectionColors)
                                {
                                    g.FillRectangle(new SolidBrush(this.XPSelectionFill), items[i].LabelBounds.X, items[i].LabelBounds.Y, items[i].LabelBounds.Width, items[i].LabelBounds.Height);
                                    g.DrawRectangle(new Pen(this.XPSelectionBorder), items[i].LabelBounds.X, items[i].LabelBounds.Y, items[i].LabelBounds.Width - 1, items[i].LabelBounds.Height - 1);

                                }
                                else
                                {
                                    g.FillRectangle(new SolidBrush(NormalSelectionFill), items[i].LabelBounds.X, items[i].LabelBounds.Y, items[i].LabelBounds.Width, items[i].LabelBounds.Height);
                                }
                                
                                g.DrawString(TruncatedString(items[i].Text, items[i].LabelBounds.Width, items[i].Font, g), items[i].Font, new SolidBrush(useXpSelectionColors ? items[i].ForeColor : Color.White), items[i].LabelBounds.X, items[i].LabelBounds.Y + 2);

                            }
                            else
                            {
                                if (items[i].LabelBounds.Width <= 5) continue;
                                g.DrawString(TruncatedString(items[i].Text, items[i].LabelBounds.Width, items[i].Font, g), items[i].Font, new SolidBrush(items[i].ForeColor), items[i].LabelBounds.X, items[i].LabelBounds.Y + 2);

                            }
                            
                        }
                        else
                        {
                            items[i].Visible = false;
                        }
                        
                        continue;
                    }
                }
                // Reached only by items outside the drawn range.
                items[i].Visible = false;                
			}
		}

        /// <summary>
        /// XP mode fills DisplayRectangle with a diagonal gradient; otherwise the base fills with
        /// BackColor, which the constructor sets to white.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        

            if (bXPBackground)
            {
                LinearGradientBrush b = new LinearGradientBrush(DisplayRectangle, paneBottomRightColor, paneTopLeftColor, LinearGradientMode.ForwardDiagonal);

                pevent.Graphics.FillRectangle (b, DisplayRectangle);
            }
            else
            {
                base.OnPaintBackground (pevent);
            }

        }

		/// <summary>
		/// Only groups react to hover. A hovered group gets Hovered, a hand cursor and a repaint of
		/// just its area; every other group loses Hovered.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

            for (int i = 0; i < groups.Count; i++)
            {
                Rectangle r;
                if (showButtons)
                {
                    // In button mode the hot area runs the full width up to the scroll bar;
                    // otherwise it is the header's own Bounds.
                    r = new Rectangle(groups[i].Bounds.X, groups[i].Bounds.Y, Width - vsize, groups[i].Bounds.Height);
                }
                else
                {
                    r = groups[i].Bounds;
                }
                
                if (r.Contains(e.X, e.Y))
                {
                    groups[i].Hovered = true;

                    Cursor.Current = Cursors.Hand;
                    Invalidate(r);
                }
                else
                {
                    groups[i].Hovered = false;
                }

            }

		}

		protected override void OnMouseHover(EventArgs e)
		{
			base.OnMouseHover (e);
		}

		/// <summary>
		/// Every group and every item is tested, so anything not under the pointer is deselected by
		/// the same click. When nothing is hit, the current selection fields are cleared but the
		/// previous selection is kept.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
            // Focus is taken first so arrow keys work right after a click.
            if (!Focused) Focus();

            bool hasClicked = false;

            for (int i = 0; i < groups.Count; i++)
            {
                Rectangle r;
                if (showButtons)
                {
                    r = new Rectangle(groups[i].Bounds.X, groups[i].Bounds.Y, Width - vsize, groups[i].Bounds.Height);
                }
                else
                {
                    r = groups[i].Bounds;
                }

                if (r.Contains(e.X, e.Y))
                {
                    hasClicked = true;

                    // Selected is only set when it is not already true, so clicking an already
                    // selected group does not set it again.
                    if (!groups[i].Selected) groups[i].Selected = true;

                    // Any click inside a group's hit area toggles it between expanded and
                    // collapsed.
                    if (groups[i].Expanded)
                    {
                        groups[i].Expanded = false;                        
                    }
                    else
                    {
                        groups[i].Expanded = true;                        
                    }
                    Invalidate();
                }
                else
                {
                    groups[i].Selected = false;                                        
                }
            }

            for (int i = 0; i < items.Count; i++)
            {
                Rectangle r;
                // Items without an image are hit only on their label; items with an image are hit
                // anywhere in Bounds.
                if(items[i].ImageIndex == -1)
                {
                    r = items[i].LabelBounds;
                }
                else
                {
                    r = items[i].Bounds;
                }
                

                // Visible comes from the last paint, so items in collapsed groups or off screen
                // cannot be clicked.
                if (r.Contains(e.X, e.Y) && items[i].Visible)
                {
                    hasClicked = true;

                    if (!items[i].Selected) items[i].Selected = true;

                    Invalidate();
                }
                else
                {
                    items[i].Selected = false;                    
                }

            }
        

            // No group or item was hit: the current selection is dropped and the control repaints.
            if (!hasClicked)
            {
                this.selectedGroupIndex = -1;
                this.selectedGroup = null;
                this.selectedItem = null;
                this.selectedItemIndex = -1;
                Invalidate();
            }

			base.OnMouseDown (e);

		}

        /// <summary>
        /// Returning true for the four arrow keys keeps them from being used for focus movement, so
        /// they reach OnKeyDown.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <summary>
        /// Up and Down step through the visible order: a group header, then that group's items if
        /// it is expanded, then the next header. A move clears Selected on the current element and
        /// sets it on the target; the selection handlers then update the index fields. Left and
        /// Right only collapse or expand a selected group.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {

            switch (e.KeyCode)
            {
                case Keys.Up:
                    {
                        if (groups.Count > 0)
                        {

                            // Nothing selected now or before: the first group becomes selected.
                            if (previousSelectedIndex == -1 && selectedItemIndex == -1 && selectedGroupIndex == -1)
                            {
                                groups[0].Selected = true;
                                Invalidate();
                            }
                            else if (selectedGroupIndex > 0)
                            {
                                // Group.Index is treated as the group's position. If the group
                                // above is collapsed or empty, its header is selected; otherwise
                                // its last item is. For example, from group 2 with group 1
                                // expanded and holding items [4, 6], item 6 is selected.
                                if (!groups[groups[selectedGroupIndex].Index - 1].Expanded || groups[groups[selectedGroupIndex].Index - 1].Items.Count == 0)
                                {
                                    int previousIndex = groups[selectedGroupIndex].Index - 1;
                                    if (groups.Count > 0)
                                    {
                                        groups[selectedGroupIndex].Selected = false;
                                        groups[previousIndex].Selected = true;
                                        Invalidate();
                                    }
                                }
                                else
                                {
                                    if (groups[selectedGroupIndex - 1].Items.Count > 0)
                                    {
                                        int itemIndex = (int)groups[selectedGroupIndex - 1].Items[groups[selectedGroupIndex - 1].Items.Count - 1];
                                        groups[selectedGroupIndex].Selected = false;
                                        items[itemIndex].Selected = true;
                                        Invalidate();
                                    }
                                }
                            }
                            else if (selectedItemIndex > -1)
                            {
                                // The item's position within its own group; at position 0 there is
                                // no earlier item, so the owning group's header is selected.
                                int idxPosition = groups[items[selectedItemIndex].GroupIndex].Items.IndexOf(selectedItemIndex);
                                int previousItem = idxPosition - 1;

                                if (groups[items[selectedItemIndex].GroupIndex].Items.Count > 0 && previousItem > -1)
                                {
                                    int itemIndex = (int)groups[items[selectedItemIndex].GroupIndex].Items[previousItem];
                                    items[selectedItemIndex].Selected = false;
                                    items[itemIndex].Selected = true;
                                    Invalidate();
                                }
                                else
                                {
                                    int gIndex = items[selectedItemIndex].GroupIndex;
                                    if (gIndex > -1)
                                    {
                                        items[selectedItemIndex].Selected = false;
                                        groups[gIndex].Selected = true;
                                        Invalidate();
                                    }
                                }                            
                            }
                            else if (previousSelectedIndex > -1 && selectedGroupIndex != 0)
                            {
                                // As with a selected group, Up from the first group stays put.
                                if (previousSelectedType == SelectionType.GROUP && previousSelectedIndex > 0)
                                {
                                    // The same rule as for a selected group, applied to the
                                    // remembered group after the current selection was cleared.
                                    if (!groups[groups[previousSelectedIndex].Index - 1].Expanded || groups[groups[previousSelectedIndex].Index - 1].Items.Count == 0)
                                    {
                                        int previousIndex = groups[previousSelectedIndex].Index - 1;
                                        if (groups.Count > 0)
                                        {
                                            groups[previousSelectedIndex].Selected = false;
                                            groups[previousIndex].Selected = true;
                                            Invalidate();
                                        }
                                    }
                                    else
                                    {
                                        if (groups[previousSelectedIndex - 1].Items.Count > 0)
                                        {
                                            int itemIndex = (int)groups[previousSelectedIndex - 1].Items[groups[previousSelectedIndex - 1].Items.Count - 1];
                                            groups[previousSelectedIndex].Selected = false;
                                            items[itemIndex].Selected = true;
                                            Invalidate();
                                        }
                                    }
                                }
                                else if (previousSelectedType == SelectionType.ITEM)
                                {
                                    // The same rule as for a selected item, applied to the
                                    // remembered item.
                                    int idxPosition = groups[items[previousSelectedIndex].GroupIndex].Items.IndexOf(previousSelectedIndex);
                                    int previousItem = idxPosition - 1;

                                    if (groups[items[previousSelectedIndex].GroupIndex].Items.Count > 0 && previousItem > -1)
                                    {
                                        int itemIndex = (int)groups[items[previousSelectedIndex].GroupIndex].Items[previousItem];
                                        items[previousSelectedIndex].Selected = false;
                                        items[itemIndex].Selected = true;
                                        Invalidate();
                                    }
                                    else
                                    {
                                        int gIndex = items[previousSelectedIndex].GroupIndex;
                                        if (gIndex > -1)
                                        {
                                            items[previousSelectedIndex].Selected = false;
                                            groups[gIndex].Selected = true;
                                            Invalidate();
                                        }
                                    }   
                                }
                            }
                        }
                        break;
                    }

                case Keys.Down:
                    {
                        if (groups.Count > 0)
                        {

                            // Nothing selected now or before: the first group becomes selected.
                            if (previousSelectedIndex == -1 && selectedItemIndex == -1 && selectedGroupIndex == -1)
                            {
                                groups[0].Selected = true;
                                Invalidate();
                            }
                            else if (selectedGroupIndex  > -1)
                            {
                                // A collapsed or empty group moves on to the next header, and the
                                // last group stays put; an expanded group with items moves into
                                // its first item.
                                if (!groups[selectedGroupIndex].Expanded || groups[selectedGroupIndex].Items.Count == 0)
                                {
                                    int nextIndex = groups[selectedGroupIndex].Index + 1;
                                    if (nextIndex < groups.Count)
                                    {
                                        groups[selectedGroupIndex].Selected = false;
                                        groups[nextIndex].Selected = true;
                                        Invalidate();
                                    }
                                }
                                else
                                {
                                    if (groups[selectedGroupIndex].Items.Count > 0)
                                    {
                                        int itemIndex = (int)groups[selectedGroupIndex].Items[0];
                                        groups[selectedGroupIndex].Selected = false;
                                        items[itemIndex].Selected = true;
                                        Invalidate();
                                    }
                                }
                                
                            }
                            else if (selectedItemIndex > -1)
                            {
                                // Moves to the next item in the same group; after the group's last
                                // item it moves to the header of the group at GroupIndex + 1, and
                                // after the last item of the last group nothing changes.
                                int idxPosition = groups[items[selectedItemIndex].GroupIndex].Items.IndexOf(selectedItemIndex);
                                int nextItem = idxPosition + 1;

                                if (groups[items[selectedItemIndex].GroupIndex].Items.Count > 0 && nextItem < groups[items[selectedItemIndex].GroupIndex].Items.Count)
                                {                                    
                                    int itemIndex = (int)groups[items[selectedItemIndex].GroupIndex].Items[nextItem];
                                    items[selectedItemIndex].Selected = false;
                                    items[itemIndex].Selected = true;
                                    Invalidate();
                                }
                                else
                                {
                                    int gIndex = items[selectedItemIndex].GroupIndex + 1;                                   
                                        if (gIndex < groups.Count)
                                        {
                                            items[selectedItemIndex].Selected = false;
                                            groups[gIndex].Selected = true;
                                            Invalidate();
                                        }                                    
                                }
                            }
                            else if (previousSelectedIndex > -1)
                            {

                                // With no current selection, Down continues from the remembered
                                // group or item by the same rules.
                                if (previousSelectedType == SelectionType.GROUP)
                                {

                                    if (!groups[previousSelectedIndex].Expanded || groups[previousSelectedIndex].Items.Count == 0)
                                    {
                                        int nextIndex = groups[previousSelectedIndex].Index + 1;
                                        if (nextIndex < groups.Count)
                                        {
                                            groups[previousSelectedIndex].Selected = false;
                                            groups[nextIndex].Selected = true;
                                            Invalidate();
                                        }
                                    }
                                    else
                                    {
                                        if (groups[previousSelectedIndex].Items.Count > 0)
                                        {
                                            int itemIndex = (int)groups[previousSelectedIndex].Items[0];
                                            groups[previousSelectedIndex].Selected = false;
                                            items[itemIndex].Selected = true;
                                            Invalidate();
                                        }
                                    }
                                }
                                else
                                {
                                    int idxPosition = groups[items[previousSelectedIndex].GroupIndex].Items.IndexOf(previousSelectedIndex);
                                    int nextItem = idxPosition + 1;

                                    if (groups[items[previousSelectedIndex].GroupIndex].Items.Count > 0 && nextItem < groups[items[previousSelectedIndex].GroupIndex].Items.Count)
                                    {
                                        int itemIndex = (int)groups[items[previousSelectedIndex].GroupIndex].Items[nextItem];
                                        items[previousSelectedIndex].Selected = false;
                                        items[itemIndex].Selected = true;
                                        Invalidate();
                                    }
                                    else
                                    {
                                        int gIndex = items[previousSelectedIndex].GroupIndex + 1;                                       
                                            if (gIndex < groups.Count)
                                            {
                                                items[previousSelectedIndex].Selected = false;
                                                groups[gIndex].Selected = true;
                                                Invalidate();
                                            }

                                    }
                                }
                            }
                        }

                        break;

                    }
                    
                // Left collapses the selected group; with an item or nothing selected it does
                // nothing.
                case Keys.Left:
                    {
                        if (selectedGroupIndex > -1)
                        {
                            if (groups[selectedGroupIndex].Expanded == true)
                            {
                                groups[selectedGroupIndex].Expanded = false;
                            }
                            Invalidate();
                        }
                        break;
                    }
                    
                // Right expands the selected group; with an item or nothing selected it does
                // nothing.
                case Keys.Right:
                    {
                        if (selectedGroupIndex > -1)
                        {
                            if (groups[selectedGroupIndex].Expanded == false)
                            {
                                groups[selectedGroupIndex].Expanded = true;
                            }
                            Invalidate();
                        }
                        break;
                    }
            }

            // The base call comes after navigation, so KeyDown subscribers see the new selection.
            base.OnKeyDown (e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {            
            // After the base call, the scroll bar is moved to the new right edge and resized, then
            // group and item width offsets are recomputed from the new Width.
            base.OnSizeChanged (e);
            AdjustScrollBars();
            AdjustGroupRects();
            AdjustItemRects();
        }

        protected override void Dispose(bool disposing)
        {
            // components holds nothing else in the code here; the scroll bar is disposed with
            // Controls by the base.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// The casts do not copy the images, so MakeTransparent changes the images the caller
        /// passed in. A null image leaves bitmapHotSpot false and the arrows are not drawn.
        /// </summary>
        private void SetBitmaps()
        {
            bitmapHotSpot = (downImage != null && upImage != null);
            if (bitmapHotSpot)
            {
                downBitmap = (Bitmap)downImage;
                downBitmap.MakeTransparent(transparentColor);
                upBitmap = (Bitmap)upImage;
                upBitmap.MakeTransparent(transparentColor);
            }
        }        

        /// <summary>
        /// Returns s unchanged when it measures under width + 6. Otherwise a string longer than 3
        /// characters has its last three characters replaced by "..."; then the character just
        /// before the ellipsis is removed until the text fits in width + 4 or only one character
        /// and the ellipsis remain. For example, "Network" becomes "Netw...", then "Net...", then
        /// "Ne...". Strings of 3 or fewer characters come back whole even when too wide.
        /// </summary>
        protected string TruncatedString(string s, int width, Font font, Graphics g)
        {
            int stringWidth = (int)g.MeasureString(s, font).Width;
            int count = s.Length;
            if (stringWidth < width + 6) return s;


            if (count > 3)
            {
                s = s.Substring(0, count - 3) + "...";
                stringWidth = (int)g.MeasureString(s, font).Width;
                while (stringWidth > width + 2 + 2)
                {
                    if (s.Length == 4) break;
                    s = s.Remove(s.Length - 4, 1);
                    stringWidth = (int)g.MeasureString(s, font).Width;
                }
            }

            return s;
        }

        /// <summary>
        /// Places a header on the unscrolled grid at Y = index * 18; scrolling is applied later
        /// through Offset. Creating Graphics from Handle forces the window handle to exist.
        /// </summary>
        private void GenerateGroupRect(int index)
        {
            int y = index * 18;

            // measure the extents of the group, plus the textsize, and finally add another hotspt extent
            Graphics localGraphics = Graphics.FromHwnd(this.Handle);
            int textwidth = (int)localGraphics.MeasureString(groups[index].Title, groups[index].Font).Width;
            localGraphics.Dispose();
            // The full measured width is stored before the cap below, so TextWidth can exceed the
            // drawn width.
            groups[index].TextWidth = textwidth;
            // The title is capped at Width - 44, and 20 more is added for the arrow hotspot. For
            // example, with Width 200 a 180-pixel title is capped at 156, giving a 176-wide
            // header.
            if (textwidth > this.Width - 40 - 4)
            {
                textwidth = this.Width - 40 - 4;
            }
            Rectangle r = new Rectangle(0, y, textwidth + 20, 18);
            groups[index].Bounds = r;
        }

        /// <summary>
        /// Appends an item to a group and sets the item's rectangle below the groups above and the
        /// group's existing items; the group title, text width and width offset are refreshed at
        /// the same time.
        /// </summary>
        private void AddItemToGroup(int index, int groupindex)
        {
            // determine the rectance of all the groups, to offset the y of the item to be added
            int cumulative = 0;
            for (int x = 0; x < groupindex; x++)
            {
                cumulative += groups[x].Height;
            }

            // Y is computed before the Add, so the count excludes the new item. For example,
            // groups above 36 and 54 high and 2 existing items give 36 + 90 + 18 = 144.
            int y = (groups[groupindex].Items.Count * 18) + cumulative + 18;
            groups[groupindex].Items.Add(index);
            if (groups[groupindex].ShowTotalGroupItems)
            {
                // With ShowTotalGroupItems the title shows the new item count in parentheses after
                // the text.
                groups[groupindex].Title = groups[groupindex].Text + " (" + groups[groupindex].Items.Count.ToString() + ")";
            }
            else
            {
                groups[groupindex].Title = groups[groupindex].Text;
            }

            Graphics localGraphics = Graphics.FromHwnd(this.Handle);
            int textwidth = (int)localGraphics.MeasureString(groups[groupindex].Title, groups[groupindex].Font).Width;
            groups[groupindex].TextWidth = textwidth;

            groups[groupindex].WidthOffset = this.Width - groups[groupindex].Bounds.X - 30;

            int itemtextwidth = (int)localGraphics.MeasureString(items[index].Text, items[index].Font).Width;
            localGraphics.Dispose();
            int offsetWidth = 0;
            // Items with a drawn image keep 60 pixels of width in reserve and others keep 40.
            if (items[index].ImageIndex != -1 && imagelist != null)
            {
                offsetWidth = 60;
            }
            else
            {
                offsetWidth = 40;
            }
            items[index].TextWidth = itemtextwidth;        

            // For example, with Width 200 and an image, a 170-pixel text is capped at 140 and the
            // item is 160 wide, starting at X 20.
            if (itemtextwidth > this.Width - offsetWidth)
            {
                itemtextwidth = this.Width - offsetWidth;
            }

            Rectangle r = new Rectangle(20, y, itemtextwidth + 20, 18);
            items[index].Bounds = r;

            Invalidate();
        }

        /// <summary>
        /// Subscribes to the new group's events, builds its title, lays out its header and
        /// refreshes the scroll range.
        /// </summary>
        private void groups_Added(int index, Group value)
        {
            groups[index].OnGroupSelected += new GroupEventHandler(GroupView_OnGroupSelected);
            groups[index].OnGroupExpandChange += new EventHandler(GroupView_OnGroupExpandChange);
            groups[index].OnTextChanged += new GroupEventHandler(GroupView_OnTextChanged);


            if (groups[index].ShowTotalGroupItems)
            {
                groups[index].Title = groups[index].Text + " (" + groups[index].Items.Count.ToString() + ")";
            }
            else
            {
                groups[index].Title = groups[index].Text;
            }

            GenerateGroupRect(index);
            AdjustScrollBars();


        }

        private void groups_Deleted(int index, Group value)
        {
            
        }

		/// <summary>
		/// Subscribes to the new item's events and appends it to the group named by its GroupIndex,
		/// so that group must already exist.
		/// </summary>
		private void items_ItemAdded(int index)
		{
			items[index].OnItemSelected += new ItemEventHandler(OnItemSelected);
			items[index].OnTextChanged += new ItemEventHandler(item_OnTextChanged);
			items[index].OnImageIndexChanged += new ItemEventHandler(GroupView_OnImageIndexChanged);
			items[index].OnGroupChanged += new ItemGroupChangeHandler(item_OnGroupChanged);
			AddItemToGroup(index, items[index].GroupIndex);
            AdjustScrollBars();
		}

		/// <summary>
		/// Rebuilds every group's member list from scratch from the items that remain, then
		/// refreshes titles and widths. Item rectangles are not rebuilt here; OnPaint recomputes
		/// each item's Y from its position in the rebuilt lists.
		/// </summary>
		private void items_ItemRemoved(int index)
		{
            foreach (Group g in groups)
            {
                g.Items.Clear();
            }

            foreach (Item i in items)
            {
                // Members are added in collection order, so each group lists its items in the
                // order they appear in items.
                groups[i.GroupIndex].Items.Add(i.Index);
            }

            foreach (Group g in groups)
            {
                if (g.ShowTotalGroupItems)
                {
                    g.Title = g.Text + " (" + g.Items.Count.ToString() + ")";
                }
                else
                {
                    g.Title = g.Text;
                }
                
                Graphics localGraphics = Graphics.FromHwnd(this.Handle);
                int stringwidth = (int)localGraphics.MeasureString(g.Title, g.Font).Width;
                localGraphics.Dispose();
                g.TextWidth = stringwidth;
                g.WidthOffset = this.Width - g.Bounds.X - 30;
            }



            AdjustScrollBars();
            Invalidate();
		}

		/// <summary>
		/// OnPaint reads vscroll.Value directly, so a repaint is all a scroll needs.
		/// </summary>
		private void vscroll_Scroll(object sender, ScrollEventArgs e)
		{
            Invalidate();
		}

        /// <summary>
        /// WidthOffset is the space from a group's left edge to 30 pixels short of the right edge.
        /// </summary>
        private void AdjustGroupRects()
        {
            if (groups.Count == 0) return;

            for (int x = 0; x < groups.Count; x++)
            {
                groups[x].WidthOffset = this.Width - groups[x].Bounds.X - 30;
            }
        }

        /// <summary>
        /// Items keep 20 pixels at the right instead of the 30 used for groups.
        /// </summary>
        private void AdjustItemRects()
        {
            if (items.Count == 0) return;

            for (int x = 0; x < items.Count; x++)
            {
                items[x].WidthOffset = this.Width - items[x].Bounds.X - 20;
            }
        }

		/// <summary>
		/// Moves and sizes the bar, sets its range to the total group height, pulls the position
		/// back when the control has grown, and shows the bar only when content is taller than the
		/// control.
		/// </summary>
		private void AdjustScrollBars()
		{
            vscroll.Location = new Point(this.Width - vscroll.Width, 0);            

            int max = 0;
            for(int i = 0; i < groups.Count; i++)
			{
				// The range is the sum of group heights, so collapsing or expanding a group
				// changes it.
				max += groups[i].Height;
			}

			this.vscroll.SmallChange = 18;
            this.vscroll.Height = this.Height;
			this.vscroll.Maximum = max;
			// LargeChange equals the control height, so by the usual WinForms rule the highest
			// reachable Value is Maximum - Height + 1.
			this.vscroll.LargeChange = this.Height;

            int heightOffset = 0;

            // On growth the scroll position drops by the amount gained, so revealed space fills
            // with content. For example, going from 200 to 250 high moves Value 80 to 30, and
            // Value 30 goes to 0. On shrinking, or on the first call, only the height is recorded.
            if (previousheight != 0 && previousheight < this.Height)
            {
                if (this.Height - previousheight > 0)
                {
                    heightOffset = this.Height - previousheight;
                    previousheight = this.Height;
                }
            }
            else
            {
                previousheight = this.Height;
            }

            // When everything fits, the bar is hidden and Value reset to 0, so group offsets
            // return to zero.
            if (max > this.Height)
            {
                if (vscroll.Value > 0)
                {
                    if (vscroll.Value - heightOffset >= 0)
                    {
                        vscroll.Value -= heightOffset;
                    }
                    else
                    {
                        vscroll.Value = 0;
                    }
                }
                vscroll.Show();
                vsize = this.vscroll.Width;
            }
			else
            {
                this.vscroll.Hide();
                this.vscroll.Value = 0;
                vsize = 0;
            }
        }

        /// <summary>
        /// Expanding or collapsing changes a group's Height, so the scroll range is recomputed.
        /// </summary>
        private void GroupView_OnGroupExpandChange(object sender, EventArgs e)
        {
            AdjustScrollBars();
        }

		/// <summary>
		/// The previous selection is recorded as an item only when an item was already selected;
		/// moving from a group to an item leaves it unchanged. If the item sticks out past the
		/// bottom or top, the view scrolls by one item height, which keeps pace with single
		/// arrow-key steps.
		/// </summary>
		private void OnItemSelected(int index)
		{
            if (selectedItemIndex > -1)
            {
                previousSelectedIndex = selectedItemIndex;
                previousSelectedType = SelectionType.ITEM;
            }
            this.selectedItem = items[index];
            this.selectedItemIndex = index;

            this.selectedGroup = null;
            this.selectedGroupIndex = -1;

            int top = 0; // this is the scrollable canvas area
            int bottom = top + this.Height;
            if (items[index].Bounds.Y + items[index].Bounds.Height > bottom)
            {
                vscroll.Value += items[index].Bounds.Height;
            }
            else if (items[index].Bounds.Y < top)
            {
                vscroll.Value -= items[index].Bounds.Height;
            }
        }

        private void item_OnTextChanged(int index)
		{
			// A text change repaints only the item's rectangle; the rectangle is not resized.
			Invalidate(items[index].Bounds);
		}

        private void GroupView_OnTextChanged(int index)
		{
            // The header is measured again from its current Title and placed back at index * 18.
            GenerateGroupRect(index);
			Invalidate(groups[index].Bounds);
		}

        /// <summary>
        /// Moves an item from its old group to the end of its new group and refreshes the old
        /// group's count in its title.
        /// </summary>
        private void item_OnGroupChanged(int index, int old, int newgroup)
        {
            if (old != -1 && groups[old].Items.Contains(index))
            {
                groups[old].Items.Remove(index);
                if (groups[old].ShowTotalGroupItems)
                {
                    groups[old].Title = groups[old].Text + " (" + groups[old].Items.Count.ToString() + ")";
                    Invalidate();
                }
                
            }

            AddItemToGroup(index, newgroup);

            // The clone is taken after this item was removed from the old group, so the old group
            // is emptied and rebuilt only from the members that stay. Each one is re-added in turn
            // so its Bounds are laid out again without a gap. For example, old members [3, 5, 7]
            // with item 5 moved become [3, 7], and item 7 is moved up to position 1. An item that
            // had no group (old -1) leaves none to rebuild.
            if (old != -1)
            {
                ArrayList original = (ArrayList)groups[old].Items.Clone();
                groups[old].Items.Clear();
                foreach (int i in original)
                {
                    AddItemToGroup(i, old);
                }
            }
            AdjustScrollBars();
            
        }

		/// <summary>
		/// The previous selection is recorded as a group only when a group was already selected. A
		/// group below the view scrolls down by one header height; one above scrolls up by the same
		/// amount, stopping at 0.
		/// </summary>
		private void GroupView_OnGroupSelected(int index)
		{
            
            if (selectedGroupIndex > -1)
            {
                previousSelectedIndex = selectedGroupIndex;
                previousSelectedType = SelectionType.GROUP;
            }

            this.selectedGroup = groups[index];
            this.selectedGroupIndex = index;

            this.selectedItemIndex = -1;
            this.selectedItem = null;

            int top = 0; // this is the scrollable canvas area
            int bottom = top + this.Height;
            if (groups[index].Bounds.Y + groups[index].Bounds.Height > bottom)
            {
                vscroll.Value += groups[index].Bounds.Height;
            }
            else if (groups[index].Bounds.Y < top)
            {
                if (vscroll.Value > 0)
                {
                    if (vscroll.Value - groups[index].Bounds.Height < 0)
                    {
                        vscroll.Value = 0;
                    }
                    else
                    {
                        vscroll.Value -= groups[index].Bounds.Height;
                    }
                }
            }
		}

        /// <summary>
        /// Repaints only the item's rectangle so the new image is drawn.
        /// </summary>
        private void GroupView_OnImageIndexChanged(int index)
        {
            Item i = items[index];
            if (i != null)
            {
                Invalidate(i.Bounds);
            }
        }
	}
}
