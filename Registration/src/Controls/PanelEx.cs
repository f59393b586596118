using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace Registration.Controls
{
	/// <summary>
	/// Panel that draws its own diagonal blue gradient background with bold white text.
	/// </summary>
	public class PanelEx : System.Windows.Forms.Panel
	{
		private string strText = "";
		private string strInformation = "";
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Text is held in this class's own field so OnPaint draws it; setting it does not repaint.
		/// </summary>
		public override string Text
		{
			get{ return strText; }
			set{ strText = value; }
		}

		public string Information
		{
			get { return strInformation; }
			set
			{
				strInformation = value;
				// Repaints only a 20-pixel strip that starts 95 pixels down, not the whole panel.
				this.Invalidate(new Rectangle(10, 95, this.Width - 10, 20));
			}
		}
		public PanelEx()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Together with DoubleBuffer, this makes OnPaint responsible for the whole surface and
			// keeps repainting from flickering.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Paints the gradient over the whole display area, then the Text inside a 10-pixel left
		/// margin. Information is never drawn here.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics gObj = e.Graphics;
			LinearGradientBrush liBack =
				new LinearGradientBrush(this.DisplayRectangle, Color.FromArgb(90, 125, 222), 
				Color.FromArgb(153, 184, 246), LinearGradientMode.BackwardDiagonal);
			gObj.FillRectangle(liBack, this.DisplayRectangle);
			liBack.Dispose();

			// A panel 200x100 gives a text box of 180x75 at (10,20).
			Rectangle rectText = new Rectangle(10, 20, this.Width - 20, this.Height - 25);
			gObj.DrawString(strText, new Font("Tahoma", 9, FontStyle.Bold), new SolidBrush(Color.White), rectText);
		}
	}
}
