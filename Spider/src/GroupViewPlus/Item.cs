/*
 * Holds the state of one entry in a grouped item view: text, image and group indices, colors,
 * font, selection, hover and visibility, plus the rectangles used for layout. Setting Text or
 * ImageIndex, changing GroupIndex, or setting Selected to true raises the matching event with the
 * item's Index, so a subscribed owner learns which entry changed. Layout starts from Bounds, which
 * also records the base Y and width. Yaxis and WidthOffset then rebuild Bounds through
 * ChangeBounds, which limits widening using the width set through TextWidth.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GroupViewPlus
{
	public class Item 
	{
		string strText;
		int intImageIndex;
		/// <summary>
		/// -1 means no group; only the three-argument constructor or the GroupIndex setter changes
		/// it.
		/// </summary>
		int intGroupIndex = -1;
		int intIndex;
		Color cForeColor;
		Font fFont;
		bool bSelected;
		bool bVisible;
		int yaxis = 0;
		/// <summary>
		/// Width reserved for the image at the left edge; OffsetLabel subtracts from it, so changes
		/// accumulate.
		/// </summary>
		int labeloffset = 20;
		/// <summary>
		/// Width last given through Bounds; ChangeBounds measures any widening against it.
		/// </summary>
		int originalWidth = 0;
		bool bHovered;
		Rectangle bounds;
		/// <summary>
		/// Stays -1 until TextWidth is set; ChangeBounds treats textWidth + 20 as the widest
		/// allowed width.
		/// </summary>
		int textWidth = -1;
		int widthoffset;
		ItemEventHandler evtItemSelected;
		ItemEventHandler evtTextChanged;
		ItemEventHandler evtImageChanged;
		ItemGroupChangeHandler evtGroupChanged;
		string strToolTipText;
		
		public string ToolTipText
		{
			get
			{
				return strToolTipText;
			}
			set
			{
				strToolTipText = value;
			}
		}
		public string Text 
		{
			set
			{
				strText = value;
				// Raised on every set, even when the text is unchanged, and the handler receives
				// the item's Index rather than the text.
				if(evtTextChanged!=null)evtTextChanged(intIndex);
			}
			get
			{
				return strText;
			}
		}
		public int ImageIndex
		{
			get
			{
				return intImageIndex;
			}
			set 
			{
				intImageIndex=value;
				if(evtImageChanged!=null)evtImageChanged(intIndex);
			}
		}
		public int Index
		{
			set
			{
				intIndex=value;
			}
			get
			{
				return intIndex;
			}
		}
		public int GroupIndex
		{
			get
			{
				
				return intGroupIndex;
			}
			set
			{
				if(intGroupIndex!=value)
				{
					// Raised before the field is updated, so a handler reading GroupIndex still
					// sees the old group; the old and new values arrive as arguments.
					if(evtGroupChanged!=null)evtGroupChanged(intIndex,intGroupIndex,value);
				}
				intGroupIndex=value;
			}
		}
		
		public Color ForeColor
		{
			set
			{
				cForeColor = value;
			}
			get
			{
				return cForeColor;
			}
		}
		public Font Font
		{
			set
			{
				fFont=value;
			}
			get
			{
				return fFont;
			}
		}
		public bool Selected
		{
			set
			{
				bSelected = value;
				// Only a set to true raises the event, and it fires again even if the item was
				// already selected; clearing the selection is silent.
				if(bSelected && evtItemSelected!=null)evtItemSelected(intIndex);
			}
			get
			{
				return bSelected;
			}
		}
		public bool Hovered
		{
			get
			{
				return bHovered;
			}
			set
			{
				bHovered = value;
			}
		}
		public Rectangle Bounds 
		{
			get
			{
				return bounds;
			}
			set
			{
				// Setting Bounds resets the layout base: Yaxis takes the new Y, and both the
				// original and the current width take the new width, dropping any earlier
				// WidthOffset.
				bounds = value;
				yaxis = bounds.Y;
				originalWidth = bounds.Width;
				widthoffset = bounds.Width;
			}
		}
		public int TextWidth
		{
			set
			{
				textWidth=value;
			}
		}
		public Rectangle ImageBounds
		{
			get
			{
				return new Rectangle(bounds.X,bounds.Y,labeloffset,bounds.Height);
			}
		}
		public Rectangle LabelBounds
		{
			get
			{
				// The label starts labeloffset pixels right of the item, but its width is always
				// bounds.Width minus a fixed 20, whatever labeloffset is.
				return new Rectangle(bounds.X+labeloffset,bounds.Y,bounds.Width-20,bounds.Height);
			}
		}
		public event ItemEventHandler OnItemSelected 
		{
			add
			{
				evtItemSelected+=value;
			}
			remove
			{
				evtItemSelected-=value;
			}
		}
		public event ItemEventHandler OnTextChanged 
		{
			add
			{
				evtTextChanged+=value;
			}
			remove
			{
				evtTextChanged-=value;
			}
		}
		public event ItemGroupChangeHandler OnGroupChanged 
		{
			add
			{
				evtGroupChanged+=value;
			}
			remove
			{
				evtGroupChanged-=value;
			}
		}
		public event ItemEventHandler OnImageIndexChanged 
		{
			add
			{
				evtImageChanged+=value;
			}
			remove
			{
				evtImageChanged-=value;
			}
		}
		public int Yaxis
		{
			get
			{
				return yaxis;
			}
			set
			{
				yaxis = value;
				// Only Y moves; ChangeBounds keeps X and Height, and the width may be clamped.
				ChangeBounds();
			}
		}
		public int WidthOffset
		{
			get
			{
				return widthoffset;
			}
			set
			{
				widthoffset = value;
				ChangeBounds();
			}
		}

		public int LabelOffset
		{
			set
			{
				// Relative, not absolute: the value is subtracted from the current offset, so
				// setting 5 twice moves the label 10 pixels left.
				OffsetLabel(value);
			}
		}
		public bool Visible
		{
			get
			{
				return bVisible;
			}
			set
			{
				bVisible = value;
			}
		}
		public Item(string text) 
		{
			intImageIndex=-1;
			strText=text;
			cForeColor=Color.Black;
			fFont=new Font("Tahoma",8.25f);
		}
		public Item(string text, int imageindex,int groupindex) 
		{
			intGroupIndex=groupindex;
			intImageIndex=imageindex;
			strText=text;
			cForeColor=Color.Black;
			fFont=new Font("Tahoma",8.25f);
		}
		public Item(string text, int imageindex)
		{
			intImageIndex=imageindex;
			strText=text;
			cForeColor=Color.Black;
			fFont=new Font("Tahoma",8.25f);
		}
		public Item(string text, int imageindex,Color forecolor)
		{
			intImageIndex=imageindex;
			strText=text;
			cForeColor=forecolor;
			fFont=new Font("Tahoma",8.25f);
		}
		public Item(string text, int imageindex,Color forecolor,Font font)
		{
			intImageIndex=imageindex;
			strText=text;
			cForeColor=forecolor;
			fFont=font;
		}

		/// <summary>
		/// Widening past the width from Bounds is capped at textWidth + 20, and if that cap is not
		/// above the original width, the width falls back to the original. Example: original 100,
		/// textWidth 150 and WidthOffset 200 give 170; with textWidth 50 the cap of 70 is not above
		/// 100, so the width returns to 100. Narrowing below the original is kept as given.
		/// </summary>
		public void ChangeBounds()
		{
			if(widthoffset>originalWidth)
			{
				if(textWidth+20>originalWidth)
				{
					if(widthoffset>textWidth+20)widthoffset=textWidth+20;
				}
				else
				{
					widthoffset = originalWidth;
				}
			}
			bounds = new Rectangle(bounds.X,yaxis,widthoffset,bounds.Height);
		}
		public void OffsetLabel(int val)
		{
			labeloffset-=val;
		}
	}
}
