/*
 * Lets the caller undo grid edits. Before the grid gets the object, the constructor reads the
 * value of every instance field, public and non-public, by reflection. OnClosed writes all of them
 * back whenever the dialog closes with any result but OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Spider
{
	/// <summary>
	/// Small properties dialog: a PropertyGrid on one object (profile, settings or filter) with OK
	/// and Cancel. The grid edits the object itself; the caller saves it on OK, and Cancel puts its
	/// fields back as they were.
	/// </summary>
	public class dlgProperties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.ComponentModel.Container components = null;
		private object objSelected;
		private FieldInfo[] fields;
		private object[] values;

		public dlgProperties(object selected, string title)
		{
			InitializeComponent();
			this.Text = title;
			objSelected = selected;
			fields = selected.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			values = new object[fields.Length];
			for(int i = 0; i < fields.Length; i++)
			{
				values[i] = fields[i].GetValue(selected);
				// The grid may change an array's items in place: keep a copy of them.
				if(values[i] is Array)
					values[i] = ((Array)values[i]).Clone();
			}
			propertyGrid.SelectedObject = selected;
		}

		protected override void OnClosed(EventArgs e)
		{
			// Closing with Escape or the title-bar close button leaves DialogResult other than OK,
			// so both restore the fields just as Cancel does.
			if(DialogResult != DialogResult.OK)
			{
				for(int i = 0; i < fields.Length; i++)
					fields[i].SetValue(objSelected, values[i]);
			}
			base.OnClosed(e);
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
			this.propertyGrid = new System.Windows.Forms.PropertyGrid();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.Location = new System.Drawing.Point(8, 8);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.Size = new System.Drawing.Size(376, 352);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(228, 368);
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(309, 368);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// dlgProperties
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(392, 400);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.propertyGrid);
			this.Name = "dlgProperties";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
