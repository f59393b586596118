using System;
using System.Drawing;

namespace TabBarPlus
{
	/// <summary>
	/// One tab of a TabBar. TabPane lays it out through Bounds and Offset and draws it from Text,
	/// Font, TextColor and ImageIndex; Index is its place in the TabCollection.
	/// </summary>
	public class Tab
	{
		public event EventHandler OnTextChanged;

		private string strText;
		private Font font = new Font("Tahoma", 8.25F);
		private Color textColor = Color.Black;
		private Rectangle bounds;
		private int intImageIndex = -1;
		private int intIndex = -1;
		private bool bSelected;
		private bool bHighlighted;

		public Tab(string text)
		{
			strText = text;
			bounds = new Rectangle(0, 1, 120, 18);
		}

		public string Text
		{
			get{ return strText; }
			set
			{
				strText = value;
				if (OnTextChanged != null)
					OnTextChanged(this, new EventArgs());
			}
		}

		public Font Font
		{
			get{ return font; }
			set{ font = value; }
		}

		public Color TextColor
		{
			get{ return textColor; }
			set{ textColor = value; }
		}

		public Rectangle Bounds
		{
			get{ return bounds; }
			set{ bounds = value; }
		}

		public int Width
		{
			get{ return bounds.Width; }
		}

		public int ImageIndex
		{
			get{ return intImageIndex; }
			set{ intImageIndex = value; }
		}

		public int Index
		{
			get{ return intIndex; }
			set{ intIndex = value; }
		}

		public bool Selected
		{
			get{ return bSelected; }
			set{ bSelected = value; }
		}

		public bool Highlighted
		{
			get{ return bHighlighted; }
			set{ bHighlighted = value; }
		}

		/// <summary>
		/// Moves the tab to x on the pane, keeping its width; with keepTop false the tab is also
		/// put back on the pane's first row.
		/// </summary>
		public void Offset(int x, bool keepTop)
		{
			bounds = new Rectangle(x, keepTop ? bounds.Y : 1, bounds.Width, 18);
		}
	}

}
