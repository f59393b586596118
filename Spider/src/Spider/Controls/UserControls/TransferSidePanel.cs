/*
 * Puts a column of link buttons for transfer actions on an XPBox panel and draws a faded icon in
 * its bottom-right corner. Clicking a link makes its private handler raise the matching public
 * event, with the panel as sender and empty EventArgs, or do nothing if no one has subscribed. On
 * every paint, OnPaint calls DrawBackGroundImage, which finds the icon among the assembly's
 * embedded resources through FindImageInResources and GetImageFromResources. It then draws the
 * icon at reduced opacity and disposes of it again.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;

namespace Spider.Controls.UserControls
{
	public class TransferSidePanel : XPGroupPlus.XPBox
	{
		#region Vars
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.LinkLabel lnkRequest;
		private System.Windows.Forms.LinkLabel lnkWhatsThisRequest;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.LinkLabel lnkStart;
		private System.Windows.Forms.LinkLabel lnkPause;
		private System.Windows.Forms.LinkLabel lnkCancel;
		private System.Windows.Forms.LinkLabel lnkCancelAll;
		private System.Windows.Forms.LinkLabel lnkClearCompleted;
		private System.Windows.Forms.LinkLabel lnkPreview;
		private System.ComponentModel.IContainer components = null;// Required designer variable.

		/// <summary>
		/// Backing delegates for the public events further down; the add and remove accessors
		/// change them, and the link handlers invoke them.
		/// </summary>
		EventHandler eventPreviewClick;
		EventHandler eventStartClick;
		EventHandler eventPauseClick;
		EventHandler eventCancelClick;
		EventHandler eventCancelAllClick;
		EventHandler eventClearCompletedClick;
		EventHandler eventRequestClick;
		EventHandler eventWhatIsThisRequestClick;

		#endregion

		#region Contructors
		public TransferSidePanel()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		#endregion

		#region Dispose
		/// <summary>
		/// components holds the tooltip created in InitializeComponent, so disposing it releases
		/// the tooltip along with the panel.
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

		#region Rendering
		/// <summary>
		/// The base paints the panel first, so the faded icon is drawn over the box's background.
		/// </summary>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics g = e.Graphics;

			DrawBackGroundImage(g);
		}

		/// <summary>
		/// Returns null when no resource has exactly this name; otherwise it returns a fresh Bitmap
		/// that the caller must dispose.
		/// </summary>
		protected Image GetImageFromResources(string name)
		{
			Image img = null;
			Stream stream = typeof(TransferSidePanel).Assembly.GetManifestResourceStream(name);
			if (stream != null)
			{
				// A copy, so that the stream and the image read from it are released here.
				using(stream)
				using(Image loaded = Image.FromStream(stream))
					img = new Bitmap(loaded);
			}
			return img;
		}

		/// <summary>
		/// Loads, draws and disposes the icon on every paint, so nothing is cached between
		/// repaints; if no matching resource exists, nothing is drawn.
		/// </summary>
		protected void DrawBackGroundImage(Graphics g)
		{
			Image img = FindImageInResources("Transfers 48x48.png");

			if(img == null)
				return;

			// The matrix keeps red, green and blue unchanged and multiplies only alpha by this
			// value, so an opaque pixel is drawn at 15% opacity.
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
			// Only the top-left part of the source image is drawn: for a 48x48 icon this is 38
			// pixels wide (48*80/100 = 38.4, truncated) and 36 high (48*75/100).
			int imageWidth=img.Width * 80 / 100;

			int imageAreaWidth = 125;
			int imageAreaHeight = 125;

			// The 125x125 target is anchored at the bottom-right of DisplayRectangle, so the
			// cropped 38x36 source is stretched to fill it and keeps to that corner as the panel
			// resizes.
			Rectangle rectangle=new Rectangle(DisplayRectangle.Right - imageAreaWidth, DisplayRectangle.Bottom - imageAreaHeight, imageAreaWidth, imageAreaHeight);

			g.DrawImage(img,rectangle, 0, 0, imageWidth, imageHeight, GraphicsUnit.Pixel, imageAtt);
			// The image came from GetImageFromResources as a new Bitmap, so disposing it here is
			// needed to avoid leaking one bitmap per paint.
			img.Dispose();
			imageAtt.Dispose();
		}

		/// <summary>
		/// Searches this class's own assembly rather than that of the runtime type, so a subclass
		/// in another assembly still finds these icons.
		/// </summary>
		protected Image FindImageInResources(string name)
		{
			Image img = null;
			string[] resArray = typeof(TransferSidePanel).Assembly.GetManifestResourceNames();
			// An empty name returns null without looking at any resource.
			if( (resArray != null) && (name != "") )
			{
				for (int loop = 0; loop < resArray.Length; loop++)
				{
					string resName = resArray[loop];
					// Matching is a case-insensitive substring test against the full manifest
					// name, which also includes the namespace prefix. The loop does not stop at a
					// hit, so when several names match, the image from the last one is returned.
					if (resName.ToLower().IndexOf(name.ToLower()) != - 1)
					{
						img = GetImageFromResources(resName);
					}
				}
			}
			return img;
		}
		#endregion

		#region Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TransferSidePanel));
			this.lnkStart = new System.Windows.Forms.LinkLabel();
			this.lnkPause = new System.Windows.Forms.LinkLabel();
			this.lnkCancel = new System.Windows.Forms.LinkLabel();
			this.lnkCancelAll = new System.Windows.Forms.LinkLabel();
			this.lnkClearCompleted = new System.Windows.Forms.LinkLabel();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.lnkRequest = new System.Windows.Forms.LinkLabel();
			this.lnkPreview = new System.Windows.Forms.LinkLabel();
			this.label1 = new System.Windows.Forms.Label();
			this.lnkWhatsThisRequest = new System.Windows.Forms.LinkLabel();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lnkStart
			// 
			// The links are centred on their line: Mono's LinkLabel offsets bottom-aligned (and, in
			// taller boxes, centred) text twice and clips it, so only the tops of the letters show.
			this.lnkStart.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkStart.Image = ((System.Drawing.Image)(resources.GetObject("lnkStart.Image")));
			this.lnkStart.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkStart.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkStart.Location = new System.Drawing.Point(16, 56);
			this.lnkStart.Name = "lnkStart";
			this.lnkStart.Size = new System.Drawing.Size(104, 23);
			this.lnkStart.TabIndex = 0;
			this.lnkStart.TabStop = true;
			this.lnkStart.Text = "Start Transfer";
			this.lnkStart.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lnkStart, "This attempts to start the selected transfer.");
			this.lnkStart.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkStart_LinkClicked);
			// 
			// lnkPause
			// 
			this.lnkPause.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkPause.Image = ((System.Drawing.Image)(resources.GetObject("lnkPause.Image")));
			this.lnkPause.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkPause.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkPause.Location = new System.Drawing.Point(16, 80);
			this.lnkPause.Name = "lnkPause";
			this.lnkPause.Size = new System.Drawing.Size(112, 23);
			this.lnkPause.TabIndex = 2;
			this.lnkPause.TabStop = true;
			this.lnkPause.Text = "Pause Transfer";
			this.lnkPause.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lnkPause, "This attempts to pause the selected transfer.");
			this.lnkPause.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkPause_LinkClicked);
			// 
			// lnkCancel
			// 
			this.lnkCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkCancel.Image = ((System.Drawing.Image)(resources.GetObject("lnkCancel.Image")));
			this.lnkCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkCancel.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkCancel.Location = new System.Drawing.Point(16, 104);
			this.lnkCancel.Name = "lnkCancel";
			this.lnkCancel.Size = new System.Drawing.Size(112, 23);
			this.lnkCancel.TabIndex = 3;
			this.lnkCancel.TabStop = true;
			this.lnkCancel.Text = "Cancel Transfer";
			this.lnkCancel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lnkCancel, "This attempts to cancel the selected transfer.");
			this.lnkCancel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkCancel_LinkClicked);
			// 
			// lnkCancelAll
			// 
			this.lnkCancelAll.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkCancelAll.Image = ((System.Drawing.Image)(resources.GetObject("lnkCancelAll.Image")));
			this.lnkCancelAll.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkCancelAll.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkCancelAll.Location = new System.Drawing.Point(16, 152);
			this.lnkCancelAll.Name = "lnkCancelAll";
			this.lnkCancelAll.Size = new System.Drawing.Size(136, 23);
			this.lnkCancelAll.TabIndex = 4;
			this.lnkCancelAll.TabStop = true;
			this.lnkCancelAll.Text = "Cancel All Transfers";
			this.lnkCancelAll.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lnkCancelAll, "This attempts to cancell all the transfers.");
			this.lnkCancelAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkCancelAll_LinkClicked);
			// 
			// lnkClearCompleted
			// 
			this.lnkClearCompleted.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkClearCompleted.Image = ((System.Drawing.Image)(resources.GetObject("lnkClearCompleted.Image")));
			this.lnkClearCompleted.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkClearCompleted.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkClearCompleted.Location = new System.Drawing.Point(16, 176);
			this.lnkClearCompleted.Name = "lnkClearCompleted";
			this.lnkClearCompleted.Size = new System.Drawing.Size(120, 23);
			this.lnkClearCompleted.TabIndex = 5;
			this.lnkClearCompleted.TabStop = true;
			this.lnkClearCompleted.Text = "Clear Completed";
			this.lnkClearCompleted.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lnkClearCompleted, "This attempts to clear all the completed transfers.");
			this.lnkClearCompleted.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkClearCompleted_LinkClicked);
			// 
			// lnkRequest
			// 
			this.lnkRequest.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkRequest.Image = ((System.Drawing.Image)(resources.GetObject("lnkRequest.Image")));
			this.lnkRequest.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkRequest.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkRequest.Location = new System.Drawing.Point(16, 248);
			this.lnkRequest.Name = "lnkRequest";
			this.lnkRequest.Size = new System.Drawing.Size(128, 23);
			this.lnkRequest.TabIndex = 7;
			this.lnkRequest.TabStop = true;
			this.lnkRequest.Text = "Request a packet";
			this.lnkRequest.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lnkRequest, "Manually request a packet once you know where/how to get it.");
			this.lnkRequest.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRequest_LinkClicked);
			// 
			// lnkPreview
			// 
			this.lnkPreview.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkPreview.Image = ((System.Drawing.Image)(resources.GetObject("lnkPreview.Image")));
			this.lnkPreview.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lnkPreview.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lnkPreview.Location = new System.Drawing.Point(16, 32);
			this.lnkPreview.Name = "lnkPreview";
			this.lnkPreview.Size = new System.Drawing.Size(120, 23);
			this.lnkPreview.TabIndex = 11;
			this.lnkPreview.TabStop = true;
			this.lnkPreview.Text = "Preview Transfer";
			this.lnkPreview.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.toolTip1.SetToolTip(this.lnkPreview, "This attempts to preview the selected transfer.");
			this.lnkPreview.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkPreview_LinkClicked);
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Tahoma", 9.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.Black;
			this.label1.Location = new System.Drawing.Point(8, 208);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(192, 40);
			this.label1.TabIndex = 8;
			this.label1.Text = "Need to transfer a particular item but you don\'t see it?";
			// 
			// lnkWhatsThisRequest
			// 
			this.lnkWhatsThisRequest.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lnkWhatsThisRequest.Image = ((System.Drawing.Image)(resources.GetObject("lnkWhatsThisRequest.Image")));
			this.lnkWhatsThisRequest.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// Top-aligned, for the same reason as lnkStart.
			this.lnkWhatsThisRequest.Location = new System.Drawing.Point(80, 280);
			this.lnkWhatsThisRequest.Name = "lnkWhatsThisRequest";
			this.lnkWhatsThisRequest.Size = new System.Drawing.Size(88, 16);
			this.lnkWhatsThisRequest.TabIndex = 6;
			this.lnkWhatsThisRequest.TabStop = true;
			this.lnkWhatsThisRequest.Text = "What is this?";
			this.lnkWhatsThisRequest.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.lnkWhatsThisRequest.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWhatsThisRequest_LinkClicked);
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Tahoma", 9.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label2.Location = new System.Drawing.Point(8, 8);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(168, 23);
			this.label2.TabIndex = 9;
			this.label2.Text = "Quick Options...";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Tahoma", 9.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(8, 136);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(168, 23);
			this.label3.TabIndex = 10;
			this.label3.Text = "General Options...";
			// 
			// TransferSidePanel
			// 
			this.Controls.Add(this.lnkPreview);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lnkRequest);
			this.Controls.Add(this.lnkWhatsThisRequest);
			this.Controls.Add(this.lnkClearCompleted);
			this.Controls.Add(this.lnkCancelAll);
			this.Controls.Add(this.lnkCancel);
			this.Controls.Add(this.lnkPause);
			this.Controls.Add(this.lnkStart);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "TransferSidePanel";
			this.Size = new System.Drawing.Size(192, 304);
			this.ResumeLayout(false);

		}
		#endregion

		#region Handlers
		/// <summary>
		/// Like the others, it does nothing when no one has subscribed.
		/// </summary>
		private void lnkPreview_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Sender is the panel and not the clicked LinkLabel, so subscribers can't tell links
			// apart by sender and must rely on which event fired.
			if(eventPreviewClick != null)
			{
				eventPreviewClick(this, new EventArgs ());
			}
		}

		private void lnkRequest_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(eventRequestClick != null)
			{
				eventRequestClick(this, new EventArgs ());
			}
			
		}

		private void lnkClearCompleted_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(eventClearCompletedClick != null)
			{
				eventClearCompletedClick(this, new EventArgs ());
			}
		}

		private void lnkCancelAll_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(eventCancelAllClick != null)
			{
				eventCancelAllClick(this, new EventArgs ());
			}
		}

		private void lnkCancel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(eventCancelClick != null)
			{
				eventCancelClick(this, new EventArgs ());
			}
		}

		private void lnkPause_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(eventPauseClick != null)
			{
				eventPauseClick(this, new EventArgs ());
			}
		}

		private void lnkStart_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(eventStartClick != null)
			{
				eventStartClick(this, new EventArgs ());
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Synchronized makes add and remove lock on the panel instance, so concurrent
		/// subscriptions can't lose each other's += or -=.
		/// </summary>
		public event EventHandler OnPreviewClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventPreviewClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventPreviewClick -= value;
			}
		}

		public event EventHandler OnStartClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventStartClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventStartClick -= value;
			}
		}

		public event EventHandler OnPauseClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventPauseClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventPauseClick -= value;
			}
		}
		
		public event EventHandler OnCancelClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventCancelClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventCancelClick -= value;
			}
		}

		public event EventHandler OnCancelAllClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventCancelAllClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventCancelAllClick -= value;
			}
		}
		
		public event EventHandler OnClearCompletedClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventClearCompletedClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventClearCompletedClick -= value;
			}
		}

		public event EventHandler OnWhatIsThisRequestClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventWhatIsThisRequestClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventWhatIsThisRequestClick -= value;
			}
		}

		public event EventHandler OnRequestClick
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.eventRequestClick += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.eventRequestClick -= value;
			}
		}
		#endregion

		/// <summary>
		/// Raised by the small link under the request section, separately from lnkRequest's own
		/// event.
		/// </summary>
		private void lnkWhatsThisRequest_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			if(eventWhatIsThisRequestClick != null)
			{
				eventWhatIsThisRequestClick(this, new EventArgs ());
			}

		}

	}
}
