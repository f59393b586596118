/*
 * Holds the state of one collapsible group in a grouped list view: its text, title, font, color,
 * flags, the items it lists and its on-screen rectangle. The rectangle assigned through Bounds is
 * the baseline that Offset shifts up for scrolling and WidthOffset widens to fit the text, both
 * through ChangeBounds. Changes to Text, Selected and Expanded are reported through events, and
 * Text and Selected pass the group's Index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace GroupViewPlus
{
	/// <summary>
	/// Summary description for Group.
	/// </summary>
	public class Group
	{
        private bool bShowTotalGroupItems = false;
        private int intIndex;
        private int offset = 0;
        private string strText;
        private Rectangle bounds;
        private Color cForeColor;
        private Font fFont;
        private bool bSelected=false;
        private string strTitle;
        private bool bHovered= false;
        private bool bExpanded;
        private bool bVisible;
        /// <summary>
        /// originalY and originalWidth record the rectangle last assigned through Bounds; -1 means
        /// Bounds has not been set yet.
        /// </summary>
        private int originalY = -1;
        private int originalWidth = -1;
        private int widthoffset = 0;
        /// <summary>
        /// Width of the group's text as given through TextWidth; it stays -1 until assigned.
        /// </summary>
        private int textWidth = -1;
        private string strToolTipText;

        ArrayList items=new ArrayList();

        public bool ShowTotalGroupItems
        {
            get { return bShowTotalGroupItems; }
            set { bShowTotalGroupItems = value; }
        }

        public string Title
        {
            get { return strTitle; }
            set { strTitle = value; }
        }

        public string ToolTipText
        {
            get { return strToolTipText; }
            set { strToolTipText = value; }
        }

        /// <summary>
        /// Gets the items that this group contains
        /// </summary>
        public ArrayList Items
        {
            get { return items; }
        }

        public string Text
        {
            get{ return strText; }
            set{
                   strText = value;
                   if( OnTextChanged != null )
                       OnTextChanged( intIndex );
        }
        }

        public int Index
        {
            get{ return intIndex; }
            set{ intIndex = value; }
        }

        public System.Drawing.Rectangle Bounds
        {
            get{ return bounds; }
            // Assigning Bounds resets the scroll and width baselines, and the stored rectangle
            // stays unscrolled until Offset or WidthOffset is set again and calls ChangeBounds.
            set{ 
                    bounds=value; 
                    originalY = bounds.Y;
                    originalWidth = bounds.Width;
                    widthoffset = bounds.Width;
                }
        }

        /// <summary>
        /// The left 20 pixels of the rectangle are the image area and LabelBounds covers the rest,
        /// so both follow any change ChangeBounds makes.
        /// </summary>
        public System.Drawing.Rectangle ImageBounds
        {
            get{ return new Rectangle( bounds.X, bounds.Y, 20, bounds.Height ); }
        }

        public System.Drawing.Rectangle LabelBounds
        {
            get{ 
                   return new Rectangle( bounds.X + 20, bounds.Y, bounds.Width - 20, bounds.Height ); }
        }

        public System.Drawing.Color ForeColor
        {
            get{ return cForeColor; }
            set{ cForeColor = value; }
        }

        public System.Drawing.Font Font
        {
            get{ return fFont; }
            set{ fFont = value; }
        }

        public bool Selected
        {
            get{ return bSelected; }
            // OnGroupSelected fires only when the group becomes selected, not when it is
            // deselected.
            set{
                   bSelected = value;
                   if( bSelected && OnGroupSelected!=null )
                       OnGroupSelected( intIndex ); 
                }
        }

        public bool Hovered
        {
            get{ return bHovered; }
            set{ bHovered = value; }
        }

        public bool Expanded
        {
            get{ return bExpanded; }
            // OnGroupExpandChange fires on every assignment, even when the value does not change.
            set{ 
                   bExpanded = value;
                   if( OnGroupExpandChange != null )
                        OnGroupExpandChange( this, new EventArgs() ); 
                }
        }

        public int Height
        {
            // Each row is 18 pixels: the header alone when collapsed, plus one row per item when
            // expanded, so three items expanded give 18 + 54 = 72.
            get{ return 18 + (bExpanded?this.items.Count * 18:0); }
        }

        public int Offset
        {
            get { return offset; }
            set 
            { 
                // An originalY of 100 with an Offset of 40 moves the group's top to 60.
                offset = value;
                ChangeBounds();
            }
        }

        /// <summary>
        /// Expands the bounds width if there are wider items in this group. Then compares the new width
        /// to the width of the text with the scrollbar offset, and ends up with the optimal width 
        /// the the bounds of the list
        /// </summary>
        public int WidthOffset
        {
            get { return widthoffset;}
            set 
            { 
                widthoffset = value; 
                ChangeBounds();
            }
        }

        public event EventHandler OnGroupExpandChange;
        public event GroupEventHandler OnTextChanged;
        public event GroupEventHandler OnGroupSelected;

        public bool Visible
        {
            get { return bVisible; }
            set { bVisible = value; }
        }

        public int TextWidth
        {
            // Write-only; set it before Offset or WidthOffset so the next ChangeBounds uses it.
            set { textWidth = value; }
        }

        public Group(string text)
		{
            this.strText = text;
            this.cForeColor = Color.Navy;
            this.fFont = new Font( "Tahoma", 8.5f, FontStyle.Bold );
        }

        //When scrolling through groups the group bounds must be recorrected to the offset
        //of the scrollbar. Making the top of the group equal to its original top minus
        //the offset, which will make the item lists appear to scroll.
        public void ChangeBounds()
        {
            
            //Handling the width of the list//
           
            if( widthoffset > originalWidth ) 
            {
                // A width above the assigned one is kept only when the text plus its 20-pixel lead
                // is wider than the original, and is capped there: with an original width of 150
                // and a text width of 180, a request of 250 becomes 200.
                if( textWidth + 20 > originalWidth )
                {
                    if( widthoffset > textWidth + 20 )
                    {
                        widthoffset = textWidth + 20;
                    }
                }
                else
                {
                   // When the text already fits, the width falls back to the original; requests
                   // not above the original width are kept as they are, even if narrower.
                   widthoffset = originalWidth; 
                }
            }
           
            //-------------------------------//
            bounds = new Rectangle( bounds.X, originalY - offset, widthoffset, bounds.Height );
        }
	}
}
