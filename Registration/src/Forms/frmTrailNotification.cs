/*
 * Decides once, in the constructor, whether the trial is still running and shapes the dialog to
 * match. The span from the first run to now is measured, and its whole days are compared with
 * TrialDays. When the trial is over, Continue is hidden and Close becomes the accept button. While
 * it runs, Close is hidden, Continue takes Close's place and becomes the cancel button. The caller
 * reads TrialOver once the constructor has returned.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Registration.Forms
{
	/// <summary>
	/// Tells an unregistered user how much of the trial is used and left, with the product code a
	/// licence must carry. Once the trial is past, or the clock stands before the first run,
	/// TrialOver is true and the dialog only offers to close; while the trial runs it only offers to
	/// continue.
	/// </summary>
	public class frmTrailNotification : System.Windows.Forms.Form
	{
		public const int TrialDays = 30;

		private bool bTrialOver = false;

		private Registration.Controls.PanelEx pnlHeader;
		private System.Windows.Forms.Label lblDays;
		private System.Windows.Forms.Label lblProductCode;
		private System.Windows.Forms.Button btnContinue;
		private System.Windows.Forms.Button btnClose;
		private System.ComponentModel.Container components = null;

		public bool TrialOver
		{
			get{ return bTrialOver; }
		}

		public frmTrailNotification(DateTime firstRun, string productCode)
		{
			InitializeComponent();

			TimeSpan used = DateTime.Now - firstRun;
			// Days counts whole days only, so 29 days and 23 hours reads as 29; the label then
			// shows 1 day left.
			int intDaysUsed = used.Days;
			// A span of minus five hours still has Days of 0, so only the Ticks test catches a
			// clock set back before the first run.
			bTrialOver = used.Ticks < 0 || intDaysUsed >= TrialDays;

			if(bTrialOver)
			{
				lblDays.Text = "Your " + TrialDays + " day trial is over. Please register to go on using the program.";
				btnContinue.Visible = false;
				this.AcceptButton = btnClose;
			}
			else
			{
				lblDays.Text = "You have used " + intDaysUsed + " of " + TrialDays + " trial days; " + (TrialDays - intDaysUsed) + " days are left.";
				btnClose.Visible = false;
				btnContinue.Location = btnClose.Location;
				this.CancelButton = btnContinue;
			}

			lblProductCode.Text = "Product code: " + productCode;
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pnlHeader = new Registration.Controls.PanelEx();
			this.lblDays = new System.Windows.Forms.Label();
			this.lblProductCode = new System.Windows.Forms.Label();
			this.btnContinue = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// pnlHeader
			// 
			this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlHeader.Name = "pnlHeader";
			this.pnlHeader.Size = new System.Drawing.Size(360, 48);
			this.pnlHeader.Text = "Trial version";
			// 
			// lblDays
			// 
			this.lblDays.Location = new System.Drawing.Point(12, 60);
			this.lblDays.Name = "lblDays";
			this.lblDays.Size = new System.Drawing.Size(336, 36);
			// 
			// lblProductCode
			// 
			this.lblProductCode.Location = new System.Drawing.Point(12, 100);
			this.lblProductCode.Name = "lblProductCode";
			this.lblProductCode.Size = new System.Drawing.Size(336, 20);
			// 
			// btnContinue
			// 
			this.btnContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnContinue.Location = new System.Drawing.Point(192, 132);
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.Text = "Continue";
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(273, 132);
			this.btnClose.Name = "btnClose";
			this.btnClose.Text = "Close";
			// 
			// frmTrailNotification
			// 
			this.AcceptButton = this.btnContinue;
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(360, 168);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnContinue);
			this.Controls.Add(this.lblProductCode);
			this.Controls.Add(this.lblDays);
			this.Controls.Add(this.pnlHeader);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmTrailNotification";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Spider.NET";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
