using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormControlExtensions
{
    public partial class CGroup : UserControl
    {
        private bool groupIsOpen = true;
        
        /// <summary>
        /// the height of the available area on top of the panel that
        /// placing them as child on this group gere
        /// </summary>
        private int groupTitleBarHeight = 15;
        
        /// <summary>
        /// what the container is supposed to say
        /// </summary>
        private string groupText = "group";

        public CGroup()
        {
            InitializeComponent();
            // The panel grows and shrinks to fit its children, and OnLayout sizes the group from
            // it.
            ClientPanel.AutoSize = true;
            ClientPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.DoubleBuffered = true;


            BackColor = UISettings.GroupBack;
        }

        /// <summary>
        /// The parent may be null; the label is written to the field directly, without Invalidate,
        /// since the control is new.
        /// </summary>
        public static CGroup Create(System.Windows.Forms.Control _parent, string _name, string _label)
        {
            CGroup result = new CGroup();
            result.Name = _name;
            result.groupText = _label;
            if (_parent != null)
            {
                result.Parent = _parent;
            }

            result.Show();

            return result;
        }



        /// <summary>
        /// making the container collapsed
        /// </summary>
        public void GroupClose()
        {
            groupIsOpen = false;
            ClientPanel.Hide();
            // Collapsed, only the title bar strip stays visible.
            this.Height = groupTitleBarHeight;

            this.Invalidate();
        }

        /// <summary>
        /// making the container expanded
        /// </summary>
        public void GroupOpen()
        {
            groupIsOpen = true;
            ClientPanel.Show();
            // OnLayout later adds a 5 pixel bottom margin to this height.
            this.Height = ClientPanel.Height + groupTitleBarHeight;


            this.Invalidate();
        }

        /// <summary>
        /// Sets the panel height to the lowest child bottom; with no children the height becomes 0.
        /// </summary>
        public void GroupAdjustSize()
        {
            int max = 0;
            foreach (Control child in ClientPanel.Controls)
                max = Math.Max(max, child.Bottom);

            ClientPanel.Height = max;
        }

        /// <summary>
        /// this method cascades down controls after the group near them have been modified
        /// </summary>
        public void GroupUpdateSiblings()
        {
            // Moves every sibling below this group so the nearest one starts right at this group's
            // bottom. Example: Top 10, Height 50, nearest sibling at 100 gives diff -40, so all of
            // them move up 40.
            if (this.Parent == null)
                return;

            List<Control> belowControls = new List<Control>();
            int top = int.MaxValue;
            foreach (Control c in Parent.Controls)
            {
                // Siblings whose Top equals this group's Top are not moved.
                if ((c != this) && (c.Top > Top))
                {
                    belowControls.Add(c);
                    if (top > c.Top)
                        top = c.Top;
                }
            }

            // do the shifting stuff here
            this.SuspendLayout();
            // With no siblings below, top stays int.MaxValue but the loop has nothing to move.
            int diff = Top + Height - top;
            foreach (Control c in belowControls)
            {
                c.Top += diff;
            }
            this.ResumeLayout();
        }

        /// <summary>
        /// basic funtion for setting the group title bar area height
        /// </summary>
        public int GroupTitleBarHeight
        {
            get
            {
                return groupTitleBarHeight;
            }
            set
            {
                groupTitleBarHeight = value;
                // The panel follows the title height so it starts directly under the title.
                ClientPanel.Top = groupTitleBarHeight;
                this.Height = ClientPanel.Height + groupTitleBarHeight;
            }
        }


        /// <summary>
        /// since this group is one of the 
        /// multiple containers to come, set the update siblings, 
        /// when any group modification happened
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Every height change from opening, closing or layout is passed on to the siblings
            // below.
            GroupUpdateSiblings();
            base.OnSizeChanged(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // Margins are 5 pixels left, right and bottom. Setting Height here raises
            // OnSizeChanged, which shifts the siblings.
            ClientPanel.Top = groupTitleBarHeight;
            if (groupIsOpen)
            {
                GroupAdjustSize();
                ClientPanel.Width = Width - 10;
                ClientPanel.Left = 5;
                Height = ClientPanel.Height + groupTitleBarHeight + 5;


            }
            else
            {
                Height = GroupTitleBarHeight;
            }


            base.OnLayout(e);
        }


        /// <summary>
        /// basic.funtion for setting the label
        /// </summary>
        public string GroupText
        {
            get
            {
                return groupText;
            }
            set
            {
                groupText = value;

                Invalidate();
            }
        }

        /// <summary>
        /// basic funtion for accesssing if the group is open or close
        /// </summary>
        public bool GroupIsOpen
        {
            get
            {
                return groupIsOpen;
            }
            set
            {
                // Does nothing when the state is unchanged, so siblings are not shifted again.
                if (groupIsOpen == value)
                    return;

                groupIsOpen = value;
                if (groupIsOpen)
                {
                    GroupOpen();
                }
                else
                {
                    GroupClose();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A "-" prefix marks an open group and "+" a collapsed one.
            if (groupIsOpen)
                e.Graphics.DrawString("-" + GroupText, this.Font, new SolidBrush(UISettings.TextColor), 0, 0);
            else
                e.Graphics.DrawString("+" + GroupText, this.Font, new SolidBrush(UISettings.TextColor), 0, 0);

            Rectangle rect = this.ClientRectangle;
            // Shrunk by one so the right and bottom border lines fall inside the client area.
            rect.Width  -= 1;
            rect.Height -= 1;
            e.Graphics.DrawRectangle(new Pen(Color.FromArgb(100, 255, 255, 255), 1), rect);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(this.BackColor), ClientRectangle);
        }


        private void ctr_group_Load(object sender, EventArgs e)
        {

        }

        private void ctr_group_MouseEnter(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void ctr_group_MouseLeave(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void ctr_group_MouseDown(object sender, MouseEventArgs e)
        {
            // Fires only for clicks on the group itself; clicks on ClientPanel go to the panel.
            GroupIsOpen = !GroupIsOpen;
        }
    }
}
