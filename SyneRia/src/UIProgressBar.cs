using System.Drawing;
using System.Windows.Forms;

namespace SyneRia
{
    /// <summary>
    /// Flat bar filled from the left with the fore colour in proportion to Value (0 to 1) over
    /// its back colour.
    /// </summary>
    public class UIProgressBar : Control
    {
        private double m_value;

        public UIProgressBar()
        {
            DoubleBuffered = true;
        }

        public double Value
        {
            get { return m_value; }
            set { m_value = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (SolidBrush b = new SolidBrush(ForeColor))
                e.Graphics.FillRectangle(b, 0, 0, (float)(ClientRectangle.Width * m_value), ClientRectangle.Height);
        }
    }
}
