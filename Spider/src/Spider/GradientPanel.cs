using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Spider
{
	public class GradientPanel : System.Windows.Forms.UserControl
	{
		private string strCaption="Gradient Panel";
		private System.Drawing.Font captionFont = new System.Drawing.Font("Tahoma", 14, FontStyle.Bold);
		private string strLabel="Label";
		private System.Drawing.Font labelFont = new System.Drawing.Font("Tahoma", 13, FontStyle.Regular);

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GradientPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Double buffering stops flicker, and ResizeRedraw repaints the whole control on every
			// resize so the bottom bar follows the new edge.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		public string Caption
		{
			get 
			{
				return strCaption;
			}
			set
			{
				strCaption = value;
				// Invalidate schedules a repaint so the new caption appears.
				Invalidate();
			}
		}

		public Font CaptionFont
		{
			get 
			{
				return captionFont;
			}
			set
			{
				captionFont = value;
			}
		}

		public string Label
		{
			get 
			{
				return strLabel;
			}
			set
			{
				strLabel = value;
				Invalidate();
			}
		}

		public Font LabelFont
		{
			get 
			{
				return labelFont;
			}
			set
			{
				labelFont = value;
			}
		}


		protected override void OnPaint(PaintEventArgs e)
		{
			// get the device context
			Graphics g = e.Graphics;
			
			// draw the strings
			g.DrawString(strCaption, captionFont, new SolidBrush(ForeColor), 10, 10);
			// Fixed pixel offsets place the label right of and below the caption.
			g.DrawString(strLabel, labelFont, new SolidBrush(ForeColor), 60, 25);
			
			// draw a ruler gradient on the panel
			Rectangle recGradient = new Rectangle(0, this.Height - 4, this.Width, 4);
			// The bar is the bottom four pixels at full width, so at the default 336x104 size it
			// spans y 100 to 104 and fades from blue to white left to right.
			LinearGradientBrush brGradient =
				new LinearGradientBrush(recGradient,
				Color.FromArgb(50, 107, 197), Color.White,
				LinearGradientMode.Horizontal);
			g.FillRectangle(brGradient, recGradient);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			// we set our color ourselves 
			base.BackColor = Color.White;
			// 
			// GradientPanel
			// 
			this.Name = "GradientPanel";
			this.Size = new System.Drawing.Size(336, 104);
		}
		#endregion

	}
}
