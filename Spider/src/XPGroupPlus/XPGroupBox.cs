/*
 * Two double-buffered controls that do all their own drawing in OnPaint. XPGroupBox fills a
 * 25-pixel caption strip with a horizontal gradient, writes the caption at a fixed offset, then
 * fills and outlines the body below it. XPBox fills and outlines its whole area. Both take the
 * body colour from BackColor, and the caption setters invalidate so a change shows on the next
 * paint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace XPGroupPlus
{
	/// <summary>
	/// Group box in the XP task-pane look: a white-to-blue caption bar holding CaptionText in
	/// CaptionFont over a light body with a thin border.
	/// </summary>
	public class XPGroupBox : System.Windows.Forms.UserControl
	{
		private string strCaptionText = "";
		private System.Drawing.Font captionFont = new System.Drawing.Font("Tahoma", 8.25F, FontStyle.Bold);
		/// <summary>
		/// Caption strip height in pixels. The body starts at this y and is Height − 26 tall, so a
		/// 100-pixel control gets a 74-pixel body.
		/// </summary>
		private int intCaptionHeight = 25;
		private System.ComponentModel.Container components = null;

		public string CaptionText
		{
			get{ return strCaptionText; }
			set
			{
				strCaptionText = value;
				Invalidate();
			}
		}

		public System.Drawing.Font CaptionFont
		{
			get{ return captionFont; }
			set
			{
				captionFont = value;
				Invalidate();
			}
		}

		public XPGroupBox()
		{
			InitializeComponent();

			// With UserPaint and AllPaintingInWmPaint, all drawing happens in OnPaint into the
			// double buffer. ResizeRedraw repaints on every resize because both rectangles depend
			// on Width and Height.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			this.BackColor = Color.FromArgb(239, 243, 255);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;

			Rectangle rectCaption = new Rectangle(0, 0, Width - 1, intCaptionHeight);
			LinearGradientBrush brCaption = new LinearGradientBrush(rectCaption, Color.White,
				Color.FromArgb(199, 211, 247), LinearGradientMode.Horizontal);
			g.FillRectangle(brCaption, rectCaption);
			// The text starts 8 pixels in and 5 down; it is neither centred in the strip nor
			// clipped to it.
			g.DrawString(strCaptionText, captionFont, new SolidBrush(Color.FromArgb(33, 93, 198)), 8, 5);

			Rectangle rectBody = new Rectangle(0, intCaptionHeight, Width - 1, Height - intCaptionHeight - 1);
			g.FillRectangle(new SolidBrush(BackColor), rectBody);
			g.DrawRectangle(new Pen(Color.White), rectBody);

			brCaption.Dispose();
		}
	}

	/// <summary>
	/// Plain XP task-pane box: a light body with a white border and no caption bar.
	/// </summary>
	public class XPBox : System.Windows.Forms.UserControl
	{
		public XPBox()
		{
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			this.BackColor = Color.FromArgb(239, 243, 255);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Width − 1 and Height − 1 put the outline's right and bottom edges on the last pixel
			// column and row.
			Rectangle rectBody = new Rectangle(0, 0, Width - 1, Height - 1);
			g.FillRectangle(new SolidBrush(BackColor), rectBody);
			g.DrawRectangle(new Pen(Color.White), rectBody);
		}
	}
}
