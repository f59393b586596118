/*
 * A tooltip-style control that becomes a top-level tool window which does not take activation,
 * stays on top and lets mouse hit tests fall through. SetToolTipText stores the text and shows the
 * window with no parent. OnPaint draws that text in bold 9-point Tahoma over a border.
 * GetToolTipDimensions measures text with the same font. RemoveAll hides the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices; 

namespace ToolTipPlus
{
	public class ToolTipEx : Control
	{ 
		[DllImport("user32", EntryPoint = "SetParent")]
		private static extern Int32 SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("user32", EntryPoint = "GetParent")]
		private static extern IntPtr GetParent(IntPtr hWndChild);

		[DllImport("user32", EntryPoint = "ShowWindow")]
		private static extern Int32 ShowWindow(IntPtr hWnd, Int32 nCmdShow);

		/// <summary>
		/// Detaches the handle from any parent window before showing it, so the tooltip floats on
		/// its own.
		/// </summary>
		private void ShowFloating()
		{
			if (Handle == IntPtr.Zero)
				CreateControl();

			Console.WriteLine("{0}", GetParent(Handle));

			SetParent(Handle, IntPtr.Zero); // set window parent to null (make right floating) 
			ShowWindow(Handle, 1); //1 = SW_NORMAL
		} // ShowFloating

		private const int WS_EX_TOOLWINDOW = 128;
		private const int WS_EX_NOACTIVATE = 134217728;
		private const int WS_EX_TOPMOST = 8;
		private const int WM_NCHITTEST = 132;
		private const int HTTRANSPARENT = -1;
 
		protected override CreateParams CreateParams
		{ 
			get
			{
				CreateParams cp = base.CreateParams;
				// The styles are OR-ed onto the base ones so the defaults stay set. NOACTIVATE
				// means showing the tooltip never moves focus away from the window beneath it.
				cp.ExStyle = cp.ExStyle | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW | WS_EX_TOPMOST; 
				cp.Parent = IntPtr.Zero;
				return cp;
			} // get
		} // CreateParams

		protected override void WndProc(ref Message m)
		{
			// Answering every hit test with HTTRANSPARENT sends clicks and hovers to whatever
			// window lies under the tooltip.
			if (m.Msg == WM_NCHITTEST) // ignore mouse messages
			{
				m.Result = (IntPtr)HTTRANSPARENT;
				return;
			} // if
			
			base.WndProc(ref m);
		} // WndProc

		protected override void OnPaint(PaintEventArgs e)
		{
			// write text and border

			Color colBackground = SystemColors.Info;
			Brush brushBackground = new SolidBrush(colBackground);
			e.Graphics.FillRectangle(brushBackground, 0,0, this.Width, this.Height);

			Brush brushText = new SolidBrush(Color.Black);
			Font fontText = new Font("Tahoma", 9, FontStyle.Bold);
			e.Graphics.DrawString(strToolTipText, fontText, brushText, new PointF(1,1));
			Pen penBorder = new Pen(brushText);
			// Subtracting 1 keeps the right and bottom border lines inside the client area.
			e.Graphics.DrawRectangle(penBorder, 0,0, ClientRectangle.Width - 1, ClientRectangle.Height - 1);

			penBorder.Dispose();
			fontText.Dispose();
			brushText.Dispose();
			brushBackground.Dispose();
		} // OnPaint

		private string strToolTipText = "";

		public ToolTipEx()
		{
			SetStyle(ControlStyles.UserPaint,true);
			SetStyle(ControlStyles.SupportsTransparentBackColor,true);
		} // ToolTipEx

		/// <summary>
		/// The text is stored before ShowFloating runs, so each call also shows the window.
		/// </summary>
		public void SetToolTipText(string tooltip)
		{
			strToolTipText = tooltip;

			ShowFloating();
		} // SetToolTipText

		/// <summary>
		/// MeasureString's float sizes are truncated, e.g. 57.8 becomes 57.
		/// </summary>
		public void GetToolTipDimensions(string text, ref int width, ref int height)
		{
			Graphics gr = Graphics.FromHwnd(Handle); // get graphics object
			Font font = new Font("Tahoma", 9, FontStyle.Bold);

			height = (int) gr.MeasureString(text, font).Height;
			width = (int) gr.MeasureString(text, font).Width;

			font.Dispose();
			gr.Dispose();
		} // GetToolTipDimensions

		/// <summary>
		/// Left empty because OnPaint already fills the whole client area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{} // OnPaintBackground

		public void RemoveAll()
		{
			if (Visible)
				Hide();
		} // RemoveAll
	} // ToolTipEx
} // ToolTipPlus
