/*
 * A user control that draws its Text at the top-left and a grey horizontal rule from just after
 * the text to the right edge, sizing its height to the measured text. Setting Text invalidates, so
 * OnPaint re-measures and redraws.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Spider
{
	public class GroupPlus : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.Container components;
		private string strText;

		public string Text
		{
			get{return this.strText;}
			set
			{
				this.strText = value;
				this.Invalidate();
			}
		}
		public GroupPlus()
		{
			this.components = null;
			this.strText = "GroupPlus1";
			this.InitializeComponent();
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			// Measuring reads this.Handle, which creates the window handle during construction.
			this.Height = (int)this.GetTextSize(this.Text).Height;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( this.components != null)
					this.components.Dispose();
			}
			base.Dispose( disposing );
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g=e.Graphics;
			SizeF sizeF=this.GetTextSize(this.strText);
			int height=(int)sizeF.Height;
			int width=(int)sizeF.Width;
			// Height is reset to the text height on every paint.
			this.Height=height;
			using(SolidBrush brush = new SolidBrush(this.ForeColor))
				g.DrawString(this.strText,this.Font,brush,0,0);

			int halfheight=this.Height/2;
			// For text 60 pixels wide, the rule runs from x=62 to Width at half the height.
			int xlinebegin=width+2;
			using(Pen pen = new Pen(Color.FromKnownColor(KnownColor.ControlDark)))
				g.DrawLine(pen,xlinebegin,halfheight,this.Width,halfheight);

		}
		private SizeF GetTextSize(string text)
		{
			//get the graphic class
			Graphics g=Graphics.FromHwnd(this.Handle);
			//current font
			Font font=this.Font;
			
			// Width caps the layout, so longer text wraps and the measured height grows.
			SizeF sizeF=g.MeasureString(text,font,this.Width);
			g.Dispose();
			return sizeF;

		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
	}
}
