/*
 * Draws a capsule-shaped badge with Label centered in it, on a transparent background.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WinFormControlExtensions
{
    public partial class CLabel : System.Windows.Forms.UserControl
    {

        public CLabel()
        {
            InitializeComponent();


            // This style must be on before an alpha-0 BackColor is assigned, or WinForms rejects
            // the transparent color.
            this.SetStyle(System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.FromArgb(0, 255, 255, 255);
            this.Font = new Font("Microsoft Sans Serif", 8.25F);

        }
        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;

                Invalidate();
            }
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            GraphicsPath gp = new GraphicsPath();
            gp.FillMode = FillMode.Winding;

            // Worked example at a size of 150x22: the inflated rect is (1,1,148,20), then shifted
            // to x 11 and narrowed to 128. Ellipses of diameter 20 at x 0 and x 130 cap both ends,
            // and winding fill paints their union as one shape.
            Rectangle clnt = this.ClientRectangle;
            clnt.Inflate(-1, -1);        // made smaller by one pixel all around
            clnt.X += clnt.Height / 2;     // shifted on x by half the height
            clnt.Width -= clnt.Height;  // width reduced by one circle height full

            gp.AddRectangle(clnt);

            gp.AddEllipse(0, 1, clnt.Height, clnt.Height);
            gp.AddEllipse(this.ClientRectangle.Width - clnt.Height, 1, clnt.Height, clnt.Height);

            gp.FillMode = FillMode.Winding;

            Region reg = new Region(gp);


            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            e.Graphics.FillPath(new SolidBrush(Color.FromArgb(255, 200, 200, 220)), gp);

            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            RectangleF rf;
            Rectangle rfu = this.ClientRectangle;
            rf = new RectangleF(rfu.Left, this.ClientRectangle.Top, this.ClientRectangle.Width, this.ClientRectangle.Height);


            // The text is centered both ways in the full client rectangle, not in the capsule.
            e.Graphics.DrawString(Label, this.Font, new SolidBrush(Color.Black), rf, sf);

        }



        private string label = "lab";

    }
}
