/*
 * Panel that paints a diagonal blue gradient with a bold white title and an information line on
 * top, double buffered and repainted in full on resize. Setting Information invalidates only the
 * strip at (10, 95) that OnPaint draws it into, so both rectangles must change together.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using ListViewPlus;

namespace Spider
{
    public class PanelEx : Panel
    {
        private Container components = null;

        /// <summary>
        /// Stored in a field instead of the base Text, and setting it does not invalidate, so a new
        /// title only shows on the next repaint.
        /// </summary>
        public override string Text
        {
            set { strText = value; }
            get { return strText; }
        }
        public string Information
        {
            set
            {
                strInformation = value;
                Invalidate(new Rectangle(10, 95, Width - 10, 20));
            }
            get { return strInformation; }
        }

        private string strText = "";
        private string strInformation = "";
        public PanelEx()
        {
            InitializeComponent();

            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;

            LinearGradientBrush LGBrush = new LinearGradientBrush(DisplayRectangle, Color.FromArgb(90, 125, 222), Color.FromArgb(153, 184, 246), LinearGradientMode.ForwardDiagonal);
            graphics.FillRectangle(LGBrush, DisplayRectangle);
            LGBrush.Dispose();

            // The title box is inset 10 px left and right, 20 px from the top and 5 px from the
            // bottom; for example, a 200x120 panel gives 10, 20, 180, 95.
            Rectangle RTop = new Rectangle(10, 20, Width - 20, Height - 25);     
            Font font = new Font("Tahoma", 9, FontStyle.Bold);
            SolidBrush brush = new SolidBrush(Color.White);
            graphics.DrawString(strText, font, brush, RTop);
            // The information goes in the status strip its setter repaints.
            graphics.DrawString(strInformation, font, brush, new Rectangle(10, 95, Width - 10, 20));
            font.Dispose();
            brush.Dispose();
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
