/*
 * Paints the whole bar in OnPaint and nowhere else. Each Maximum or Value setter only invalidates.
 * The double-buffer, user-paint and all-painting styles keep the system from drawing the
 * background, and ResizeRedraw repaints the bar on every size change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace ProgressBarPlus
{
	/// <summary>
	/// Flat progress bar drawn by hand: a border on BackColor and a gradient fill for
	/// Value / Maximum of the width.
	/// </summary>
	public class ProgressBarEx : System.Windows.Forms.UserControl
	{
		private int intValue = 0;
		private int intMaximum = 100;
		private System.ComponentModel.Container components = null;

		public int Maximum
		{
			get { return intMaximum; }
			set
			{
				intMaximum = value;
				Invalidate();
			}
		}

		public int Value
		{
			get { return intValue; }
			set
			{
				intValue = value;
				Invalidate();
			}
		}

		public ProgressBarEx()
		{
			InitializeComponent();

			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.FillRectangle(new SolidBrush(this.BackColor), this.ClientRectangle);

			// A Maximum of 0 or less shows an empty bar; Value is kept within 0..Maximum.
			int intFill = 0;
			if(intMaximum > 0)
			{
				int intPart = Math.Max(0, Math.Min(intValue, intMaximum));
				// The fill spans the inner width of Width minus 4, scaled by Value over Maximum.
				// For example, Width 104, Value 50 and Maximum 100 give 100 * 50 / 100 = 50
				// pixels. The long cast keeps a large width times value from overflowing an int.
				intFill = (int)((long)(Width - 4) * intPart / intMaximum);
			}
			// A height of 4 or less leaves no inner area inside the two-pixel margin, so no fill
			// is drawn.
			if(intFill > 0 && Height > 4)
			{
				Rectangle rFill = new Rectangle(2, 2, intFill, Height - 4);
				LinearGradientBrush brFill = new LinearGradientBrush(rFill, Color.FromArgb(153, 184, 246), Color.FromArgb(49, 106, 197), LinearGradientMode.Vertical);
				g.FillRectangle(brFill, rFill);
				brFill.Dispose();
			}
			g.DrawRectangle(new Pen(Color.FromArgb(127, 157, 185)), 0, 0, Width - 1, Height - 1);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
	}
}
