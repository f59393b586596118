/*
 * Shows a welcome message in an XPGroupBox captioned "Welcome" and draws a faded home icon in its
 * bottom-right corner. The drawing works as in the transfer side panel: it loads from manifest
 * resources on every paint, scales alpha to 15%, crops the source and stretches it into a fixed
 * square. A SizeChanged handler widens or narrows the message label to follow the pane's width.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;

namespace Spider
{
	public class WelcomePane : XPGroupPlus.XPGroupBox
	{
		private System.Windows.Forms.Label lblWelcome;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public WelcomePane()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Set after InitializeComponent, so this text replaces anything the designer assigned
			// to the label.
			lblWelcome.Text = "Welcome to the Spider.NET Project, downloading and finding files over an IRC network never got eaiser!\n\nAiming to be the most advanced program of its kind!";
		}

		#region Dispose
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

		#endregion

		#region Renderers
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics g = e.Graphics;

			DrawBackGroundImage(g);
		}

		protected Image GetImageFromResources(string name)
		{
			Image img = null;
			// GetType() searches the runtime type's assembly, so for a subclass defined elsewhere
			// the stream is looked up in that subclass's assembly.
			Stream stream = this.GetType().Assembly.GetManifestResourceStream(name);
			if (stream != null)
			{
				// A copy, so that the stream and the image read from it are released here.
				using(stream)
				using(Image loaded = System.Drawing.Image.FromStream(stream))
					img = new Bitmap(loaded);
			}
			return img;
		}

		protected void DrawBackGroundImage(Graphics g)
		{
			Image img = FindImageInResources("Home 48x48.png");

			if(img == null)
				return;

			float fOpacity = 0.15F;

			//Create a color matrix object
			float[][]matrixItems = { 
									   new float[] {1, 0, 0, 0, 0},
									   new float[] {0, 1, 0, 0, 0},
									   new float[] {0, 0, 1, 0, 0},
									   new float[] {0, 0, 0, fOpacity, 0}, 
									   new float[] {0, 0, 0, 0, 1}};

			ColorMatrix colorMatrix = new ColorMatrix(matrixItems);

			//Create an image attributes object and set it's color matrix
			ImageAttributes imageAtt = new ImageAttributes();

			imageAtt.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default,
				ColorAdjustType.Bitmap);

			//Make the rectangle being used to draw the image object the right size
			int imageHeight=img.Height * 75 / 100;
			int imageWidth=img.Width * 80 / 100;

			// A smaller 85x85 target than the side panel's 125x125, to suit this pane's 180x144
			// default size.
			int imageAreaWidth = 85;
			int imageAreaHeight = 85;

			Rectangle rectangle=new Rectangle(DisplayRectangle.Right - imageAreaWidth, DisplayRectangle.Bottom - imageAreaHeight, imageAreaWidth, imageAreaHeight);

			g.DrawImage(img,rectangle, 0, 0, imageWidth, imageHeight, GraphicsUnit.Pixel, imageAtt);
			img.Dispose();
			imageAtt.Dispose();
		}

		protected Image FindImageInResources(string name)
		{
			Image img = null;
			string[] resArray = this.GetType().Assembly.GetManifestResourceNames();
			if( (resArray != null) && (name != "") )
			{
				for (int loop = 0; loop < resArray.Length; loop++)
				{
					string resName = resArray[loop];
					// Case-insensitive substring match over all resource names; the last match
					// wins because the loop keeps going after a hit.
					if (resName.ToLower().IndexOf(name.ToLower()) != - 1)
					{
						img = GetImageFromResources(resName);
					}
				}
			}
			return img;
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblWelcome = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblWelcome
			// 
			this.lblWelcome.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblWelcome.Location = new System.Drawing.Point(8, 40);
			this.lblWelcome.Name = "lblWelcome";
			this.lblWelcome.Size = new System.Drawing.Size(160, 96);
			this.lblWelcome.TabIndex = 1;
			this.lblWelcome.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// WelcomePane
			// 
			this.CaptionFont = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.CaptionText = "Welcome";
			this.Controls.Add(this.lblWelcome);
			this.Name = "WelcomePane";
			this.Size = new System.Drawing.Size(180, 144);
			this.SizeChanged += new System.EventHandler(this.WelcomePane_SizeChanged);
			this.ResumeLayout(false);

		}
		#endregion

		private void WelcomePane_SizeChanged(object sender, System.EventArgs e)
		{
			// Keeps the label 12 pixels narrower than the pane, e.g. width 200 gives 188. Only the
			// width follows the pane, and the height is kept. The handler is attached after the
			// designer sets Size, so the label stays 160 wide until the first resize.
			lblWelcome.Size = new Size(this.Width - 12, lblWelcome.Height);
		}
	}
}
