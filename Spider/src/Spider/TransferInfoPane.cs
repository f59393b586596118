/*
 * Displays one transfer's details in a white pane: callers fill the public labels and progress
 * bar, and set Extension to choose the file icon. Setting a new Extension invalidates the fixed
 * icon box, and the Paint handler redraws that box with either the placeholder image or an icon
 * from APIFunctions.GetFileIcon. SizeChanged keeps the right column and close link tied to the
 * right edge and stretches the middle column. A full-size hint label covers everything until
 * HideInactiveText is called, and the close link hides the whole pane.
 */
namespace Spider
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Panel showing details of one transfer, with an icon box on the left, labels in the middle
	/// and server/network on the right.
	/// </summary>
	public class TransferInfoPane : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.LinkLabel lblClose;
		public System.Windows.Forms.Label lblTitle;
		public System.Windows.Forms.Label lblFileName;
		public System.Windows.Forms.Label lblFileType;
		public System.Windows.Forms.Label lblServer;
		public System.Windows.Forms.Label lblCurrentStatus;
		public System.Windows.Forms.Label lblProgress;
		public ProgressBarPlus.ProgressBarEx pbProgress;
		public System.Windows.Forms.Label lblNetwork;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Label lblInactiveText;
		private System.ComponentModel.IContainer components;

		public int currentTID = 0;
		private string strExtension = "";
		/// <summary>
		/// Uses plain string inequality, so assigning the same extension causes no repaint; an
		/// empty string makes Paint draw the placeholder image instead of looking up an icon.
		/// </summary>
		public string Extension
		{
			get { return strExtension; }
			set
			{
				if(value != strExtension)
				{
					strExtension = value;
					// Repaints only the icon box, which must match the rectangle drawn in
					// TransferInfoPane_Paint.
					this.Invalidate(new System.Drawing.Rectangle(8, 16, 80, 88));
				}
			}
		}
		#region Methods
		public TransferInfoPane()
		{
			InitializeComponent();
		}
		/// <summary>
		/// imageList1 was created with components as its container, so disposing components also
		/// disposes the image list.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && this.components != null)
				this.components.Dispose();
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(TransferInfoPane));
			this.lblTitle = new System.Windows.Forms.Label();
			this.lblClose = new System.Windows.Forms.LinkLabel();
			this.lblFileName = new System.Windows.Forms.Label();
			this.lblFileType = new System.Windows.Forms.Label();
			this.lblServer = new System.Windows.Forms.Label();
			this.lblCurrentStatus = new System.Windows.Forms.Label();
			this.lblProgress = new System.Windows.Forms.Label();
			this.pbProgress = new ProgressBarPlus.ProgressBarEx();
			this.lblNetwork = new System.Windows.Forms.Label();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.lblInactiveText = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 9.5F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(104, 8);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(360, 32);
			this.lblTitle.TabIndex = 0;
			this.lblTitle.Text = "Title: n/a";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblClose
			// 
			this.lblClose.LinkColor = System.Drawing.Color.Red;
			this.lblClose.Location = new System.Drawing.Point(472, 0);
			this.lblClose.Name = "lblClose";
			this.lblClose.Size = new System.Drawing.Size(40, 24);
			this.lblClose.TabIndex = 2;
			this.lblClose.TabStop = true;
			this.lblClose.Text = "close";
			this.lblClose.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblClose.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblClose_LinkClicked);
			// 
			// lblFileName
			// 
			this.lblFileName.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFileName.Location = new System.Drawing.Point(104, 40);
			this.lblFileName.Name = "lblFileName";
			this.lblFileName.Size = new System.Drawing.Size(264, 16);
			this.lblFileName.TabIndex = 3;
			this.lblFileName.Text = "File Name: n/a";
			this.lblFileName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblFileType
			// 
			this.lblFileType.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFileType.Location = new System.Drawing.Point(104, 56);
			this.lblFileType.Name = "lblFileType";
			this.lblFileType.Size = new System.Drawing.Size(168, 16);
			this.lblFileType.TabIndex = 4;
			this.lblFileType.Text = "File Type: n/a";
			this.lblFileType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblServer
			// 
			this.lblServer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblServer.Location = new System.Drawing.Point(384, 32);
			this.lblServer.Name = "lblServer";
			this.lblServer.Size = new System.Drawing.Size(128, 16);
			this.lblServer.TabIndex = 5;
			this.lblServer.Text = "Server: n/a";
			this.lblServer.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// lblCurrentStatus
			// 
			this.lblCurrentStatus.Location = new System.Drawing.Point(104, 72);
			this.lblCurrentStatus.Name = "lblCurrentStatus";
			this.lblCurrentStatus.Size = new System.Drawing.Size(248, 16);
			this.lblCurrentStatus.TabIndex = 11;
			this.lblCurrentStatus.Text = "Current Status: n/a";
			this.lblCurrentStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblProgress
			// 
			this.lblProgress.Location = new System.Drawing.Point(104, 88);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(248, 16);
			this.lblProgress.TabIndex = 12;
			this.lblProgress.Text = "Progress: n/a";
			this.lblProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pbProgress
			// 
			this.pbProgress.BackColor = System.Drawing.Color.White;
			this.pbProgress.Location = new System.Drawing.Point(104, 104);
			this.pbProgress.Maximum = 100;
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new System.Drawing.Size(248, 20);
			this.pbProgress.TabIndex = 13;
			this.pbProgress.Value = 0;
			// 
			// lblNetwork
			// 
			this.lblNetwork.Location = new System.Drawing.Point(384, 48);
			this.lblNetwork.Name = "lblNetwork";
			this.lblNetwork.Size = new System.Drawing.Size(128, 16);
			this.lblNetwork.TabIndex = 14;
			this.lblNetwork.Text = "Network: n/a";
			this.lblNetwork.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// imageList1
			// 
			this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList1.ImageSize = new System.Drawing.Size(48, 48);
			// Image 0 (no file) comes as a bitmap: Mono cannot write an ImageListStreamer into a .resx.
			this.imageList1.Images.Add(((System.Drawing.Image)(resources.GetObject("imageList1.Image0"))));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// lblInactiveText
			// 
			this.lblInactiveText.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblInactiveText.Location = new System.Drawing.Point(0, 0);
			this.lblInactiveText.Name = "lblInactiveText";
			this.lblInactiveText.Size = new System.Drawing.Size(520, 152);
			this.lblInactiveText.TabIndex = 15;
			this.lblInactiveText.Text = "More information about a transfer is displayed here.";
			this.lblInactiveText.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// TransferInfoPane
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblInactiveText);
			this.Controls.Add(this.lblClose);
			this.Controls.Add(this.lblNetwork);
			this.Controls.Add(this.pbProgress);
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.lblCurrentStatus);
			this.Controls.Add(this.lblServer);
			this.Controls.Add(this.lblFileType);
			this.Controls.Add(this.lblFileName);
			this.Controls.Add(this.lblTitle);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "TransferInfoPane";
			this.Size = new System.Drawing.Size(520, 152);
			this.SizeChanged += new System.EventHandler(this.TransferInfoPane_SizeChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.TransferInfoPane_Paint);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Only left edges and widths change; every Top and Height keeps its designer value, so a
		/// taller pane is not stretched vertically. The close link follows the same rule as the
		/// right column: 520-48 = 472.
		/// </summary>
		private void TransferInfoPane_SizeChanged(object sender, System.EventArgs e)
		{
			// Size changed...reposition everything
			lblClose.SetBounds(this.Width - 48, lblClose.Top, lblClose.Width, lblClose.Height);

			// Right column is 128 wide with an 8 pixel margin, placed from the pane's own width
			// wherever the pane sits: 520 wide gives 520-136 = 384, the designer position.
			int ControlLeft = this.Width - 128 - 8;
			lblServer.SetBounds(ControlLeft, lblServer.Top, lblServer.Width, lblServer.Height);
			lblNetwork.SetBounds(ControlLeft, lblNetwork.Top, lblNetwork.Width, lblNetwork.Height);

			// These widths keep the designer sizes at 520 wide: 520-272 = 248, 520-256 = 264, and
			// 520-160 = 360.
			pbProgress.Width = this.Width - 104 - 168;
			lblCurrentStatus.Width = this.Width - 104 - 168;
			lblProgress.Width = this.Width - 104 - 168;
			lblFileName.Width = this.Width - 104 - 152;
			lblTitle.Width = this.Width - 104 - 56;
		}
		private void TransferInfoPane_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Paint the file icon
			System.Drawing.Graphics g = e.Graphics;
			// Same rectangle the Extension setter invalidates; change both together.
			Rectangle rPaint = new Rectangle(8, 16, 80, 88);
			// The brush and pen are created on every paint and released by using, so nothing is
			// held between repaints.
			using(SolidBrush brush = new SolidBrush(System.Drawing.SystemColors.Info))
				g.FillRectangle(brush, rPaint);
			using(Pen pen = new Pen(System.Drawing.Color.Black))
				g.DrawRectangle(pen, rPaint);

			Rectangle rIcon;
			// An empty extension draws image 0 of imageList1, centred: 80/2-24 = 16 and 88/2-24 =
			// 20, so it lands at (24, 36).
			if(this.strExtension == "")
			{
				// No file selected
				rIcon = new System.Drawing.Rectangle(rPaint.X + (rPaint.Width / 2 - 24), rPaint.Y + (rPaint.Height / 2 - 24), 48, 48);
				g.DrawImage(this.imageList1.Images[0], rIcon);
			}
			else
			{
				int IconSize = 48;
				// IconSize is fixed at 48, so only the 48 case runs.
				switch(IconSize)
				{
					case 32: // SmallIcons = false
						Icon iLarge = APIFunctions.GetFileIcon(strExtension, false);
						rIcon = new System.Drawing.Rectangle(rPaint.X + (rPaint.Width / 2 - iLarge.Width / 2), rPaint.Y + (rPaint.Height / 2 - iLarge.Height / 2), 32, 32);
						g.DrawIcon(iLarge, rIcon);
						iLarge.Dispose();
						break;
					case 48: // Default
						// A new icon is fetched on every paint and disposed right after drawing;
						// it is scaled into the 48 by 48 square at (24, 36) whatever its own size.
						Icon iExtraLarge = APIFunctions.GetFileIcon(strExtension, false);
						rIcon = new System.Drawing.Rectangle(rPaint.X + (rPaint.Width / 2 - 24), rPaint.Y + (rPaint.Height / 2 - 24), 48, 48);
						g.DrawIcon(iExtraLarge, rIcon);
						iExtraLarge.Dispose();
						break;
					default: // SmallIcons = true
						Icon iSmall  = APIFunctions.GetFileIcon(strExtension, true);
						rIcon = new System.Drawing.Rectangle(rPaint.X + (rPaint.Width / 2 - iSmall.Width / 2), rPaint.Y + (rPaint.Height / 2 - iSmall.Height / 2), 16, 16);
						g.DrawIcon(iSmall, rIcon);
						iSmall.Dispose();
						break;
				}
			}
		}
		public void HideInactiveText()
		{
			// The hint label fills the pane and is added first, so it sits on top of every other
			// control until hidden.
			lblInactiveText.Visible = false;
		}
		/// <summary>
		/// Showing the hint again covers the detail controls without clearing their text.
		/// </summary>
		public void ShowInactiveText()
		{
			lblInactiveText.Visible = true;
		}
		#endregion

		#region Events
		private void lblClose_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// This only hides the pane, so the parent can show it again.
			this.Hide();
		}
		#endregion
	}
}
