/*
 * Builds a simple vertical form inside one host control and provides GDI+ helpers that draw
 * rectangles with rounded corners. UISettings holds shared static colors and spacing, plus helpers
 * that outline or fill a rectangle whose corners are arcs. UIBuilder is bound to one container
 * when it is constructed. Each of its Add methods creates a control, copies the builder's current
 * font and colors onto it, and parents it to the container, which appends the control to the
 * container's child list. Rearrange runs on every Resize and Layout of the container and stacks
 * those children top to bottom at full width, in list order. SetValue finds a child by name and
 * pushes a value into it according to the child's type.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace WinFormControlExtensions
{
    #region Event Handler
    
    /// <summary>
    /// set these event handlers to handle custom (panel) UI events
    /// </summary>
    public delegate void ValueChangedHandler(object sender, ValueChangedEventArgs e);
    /// <summary>
    /// Each delegate takes the event-args class of the same stem, which carries the old and new
    /// values and a CancelEvent flag the handler can set.
    /// </summary>
    public delegate void ColorValueChangedHandler(object sender, ColorValueChanedEventArgs e);
    public delegate void TextEnteredHandler(object sender, TextEnteredEventArgs e);
    public delegate void ItemSelectedHandler(object sender, ItemSelectedEventArgs e);
    public delegate void ScrolledHandler(object sender, ScrolledEventArgs e);

    #endregion
    #region Rendering Settings

    public class UISettings
    {
        #region Colors
        /// <summary>
        /// These fields are static and writable, so a change here is seen by all code that reads
        /// them afterwards.
        /// </summary>
        public static System.Drawing.Color ActiveBackColor = System.Drawing.Color.FromArgb(255, 160, 180, 200);
        public static System.Drawing.Color ActiveButtonColor = System.Drawing.Color.FromArgb(255, 255, 255, 255);
        public static System.Drawing.Color HoverColor = System.Drawing.Color.FromArgb(255, 200, 220, 240);
        public static System.Drawing.Color ActiveTextColor = System.Drawing.Color.Black;
        public static System.Drawing.Color InputTextColor = System.Drawing.Color.White;
        public static System.Drawing.Color TextColor = System.Drawing.Color.White;
        public static  System.Drawing.Color GroupBack = System.Drawing.Color.FromArgb(255, 200, 200, 200);
        #endregion
        public static int Verticalspacing = 5;

        /// <summary>
        /// Outlines r with corners made of arcs of diameter d. The four arcs go clockwise from the
        /// top-left, with start angles 180, 270, 0 and 90 degrees. GraphicsPath joins each arc to
        /// the next with a straight segment, and those joins form the sides.
        /// </summary>
        public static void DrawRoundedRectangle(System.Drawing.Graphics g, System.Drawing.Rectangle r, int d, System.Drawing.Pen p)
        {
            // Below 2 pixels in either direction there is no room for arcs, so a plain rectangle
            // is drawn with the thin side forced to 1; a 40x0 rectangle becomes 40x1. r is a
            // struct copy, so the caller's rectangle is not changed.
            if (r.Height < 2 || r.Width < 2)
            {
                if (r.Height<2) r.Height = 1;
                if (r.Width<2) r.Width = 1;
                g.DrawRectangle(p, r);
                return;
            }
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
            gp.AddArc(r.X, r.Y, d, d, 180, 90);
            gp.AddArc(r.X + r.Width - d, r.Y, d, d, 270, 90);
            gp.AddArc(r.X + r.Width - d, r.Y + r.Height - d, d, d, 0, 90);
            gp.AddArc(r.X, r.Y + r.Height - d, d, d, 90, 90);
            gp.AddLine(r.X, r.Y + r.Height - d, r.X, r.Y + d / 2);
            g.DrawPath(p, gp);
        }

        /// <summary>
        /// Builds the same arc path as DrawRoundedRectangle but fills it with the brush instead of
        /// stroking it with a pen.
        /// </summary>
        public static void FillRoundedRectangle(System.Drawing.Graphics g, System.Drawing.Rectangle r, int d, System.Drawing.Brush b)
        {
            if (r.Height < 2 || r.Width < 2)
            {
                if (r.Height < 2) r.Height = 1;
                if (r.Width < 2) r.Width = 1;
                g.FillRectangle(b, r);
                return;
            }
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
            gp.AddArc(r.X, r.Y, d, d, 180, 90);
            gp.AddArc(r.X + r.Width - d, r.Y, d, d, 270, 90);
            gp.AddArc(r.X + r.Width - d, r.Y + r.Height - d, d, d, 0, 90);
            gp.AddArc(r.X, r.Y + r.Height - d, d, d, 90, 90);
            gp.AddLine(r.X, r.Y + r.Height - d, r.X, r.Y + d / 2);
            g.FillPath(b, gp);
        }


        /// <summary>
        /// Float overload; the 2-unit threshold and the arc order match the integer version.
        /// </summary>
        public static void DrawRoundedRectangle(System.Drawing.Graphics g, System.Drawing.RectangleF r, float d, System.Drawing.Pen p)
        {
            if (r.Height < 2 || r.Width < 2)
            {
                if (r.Height < 2) r.Height = 1;
                if (r.Width < 2) r.Width = 1;
                g.DrawRectangle(p, r.X,r.Y,r.Width,r.Height);
                return;
            }
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
            gp.AddArc(r.X, r.Y, d, d, 180, 90);
            gp.AddArc(r.X + r.Width - d, r.Y, d, d, 270, 90);
            gp.AddArc(r.X + r.Width - d, r.Y + r.Height - d, d, d, 0, 90);
            gp.AddArc(r.X, r.Y + r.Height - d, d, d, 90, 90);
            gp.AddLine(r.X, r.Y + r.Height - d, r.X, r.Y + d / 2);
            g.DrawPath(p, gp);
        }

        /// <summary>
        /// Float counterpart of the integer fill, with the same fallback to a plain rectangle when
        /// the shape is thin.
        /// </summary>
        public static void FillRoundedRectangle(System.Drawing.Graphics g, System.Drawing.RectangleF r, float d, System.Drawing.Brush b)
        {
            if (r.Height < 2 || r.Width < 2)
            {
                if (r.Height < 2) r.Height = 1;
                if (r.Width < 2) r.Width = 1;
                g.FillRectangle(b, r);
                return;
            }
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
            gp.AddArc(r.X, r.Y, d, d, 180, 90);
            gp.AddArc(r.X + r.Width - d, r.Y, d, d, 270, 90);
            gp.AddArc(r.X + r.Width - d, r.Y + r.Height - d, d, d, 0, 90);
            gp.AddArc(r.X, r.Y + r.Height - d, d, d, 90, 90);
            gp.AddLine(r.X, r.Y + r.Height - d, r.X, r.Y + d / 2);
            g.FillPath(b, gp);
        }
    }
    #endregion

    #region UI Builder
    /// <summary>
    /// Holds one container and the style values that each Add method copies onto new controls; with
    /// a null container every member does nothing or returns null.
    /// </summary>
    public class UIBuilder
    {
        Control Container = null;

        /// <summary>
        /// Copied onto buttons and check buttons when they are created, so changing it later does
        /// not restyle controls that already exist.
        /// </summary>
        Color buttonColor = Color.LightGray;
        /// <summary>
        /// Back color for text boxes and list boxes, copied when each one is created.
        /// </summary>
        Color textBoxColor = Color.FromArgb(255,100,150,200);

        /// <summary>
        /// Assigned to each control when it is created; replacing TheFont later leaves existing
        /// controls with the old font object.
        /// </summary>
        Font theFont = new Font("Calibtri", 7, FontStyle.Regular, GraphicsUnit.Point);

        /// <summary>
        /// Subscribes to Resize and Layout so the stack is redone whenever the container changes
        /// size or lays out; with a null container nothing is hooked.
        /// </summary>
        public UIBuilder(Control _Container)
        {
            Container = _Container;
            if (Container != null)
            {
                Container.Resize += new EventHandler(Container_Resize);
                Container.Layout += new LayoutEventHandler(Container_Layout);
            }
        }

        /// <summary>
        /// Searches only the container's direct children and returns the first whose Name matches
        /// exactly, or null if none does. Captions made by AddLabel carry a "_label" suffix, so a
        /// lookup by the label text finds the input control, not its caption.
        /// </summary>
        public Control GetControlByName(string _name)
        {
            if (Container ==null)
            {
                    return null;
            }
            foreach (Control ctr in Container.Controls)
            {
                if (ctr.Name == _name)
                {
                    return ctr;
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes a value into a control according to its type: a bool into a CCheckBox, a double
        /// or int into a CScrollBar, and anything into a TextBox via ToString, so for a TextBox
        /// _value must not be null. A value of another type, or a control of another kind, is
        /// ignored and the control is still returned.
        /// </summary>
        public Control SetValue(Control _ctr, object _value)
        {
            if (_ctr == null) return null;
            if (_ctr is CCheckBox)
            {
                if (_value is bool)
                {
                    (_ctr as CCheckBox).Checked = (bool)_value;
                }
            }
            else if (_ctr is CScrollBar)
            {
                if (_value is double)
                {
                    (_ctr as CScrollBar).Value = (double)_value;
                }
                else if (_value is int)
                {
                    (_ctr as CScrollBar).Value = (int)_value;
                }
            }
            else if (_ctr is TextBox)
            {
                (_ctr as TextBox).Text = _value.ToString();
            }
            return _ctr;

        }

        /// <summary>
        /// An unknown name yields a null control, which the other overload returns as null.
        /// </summary>
        public Control SetValue(string _name, object _value)
        {
           return  SetValue(GetControlByName(_name), _value);
        }

        public Color ButtonColor
        {
            get
            {
                return (buttonColor);
            }
            set
            {
                buttonColor = value;
            }
        }

        public Color TextBoxColor
        {
            get
            {
                return (textBoxColor);
            }
            set
            {
                textBoxColor = value;
            }
        }

        public Font TheFont
        {
            get
            {
                return (theFont);
            }
            set
            {
                theFont = value;
            }
        }



        void Container_Layout(object sender, LayoutEventArgs e)
        {
            Rearrange();
        }

        void Container_Resize(object sender, EventArgs e)
        {
            Rearrange();
        }

        /// <summary>
        /// Disposes every child and then empties the container. The children are copied to a list
        /// first because disposing a child removes it from the Controls collection, which would
        /// break a loop over that live collection.
        /// </summary>
        public void Clear()
        {
            if (Container == null) return;
            foreach (Control ctr in Container.Controls.Cast<Control>().ToList())
            {
                ctr.Dispose();
            }
            Container.Controls.Clear();
        }

        /// <summary>
        /// Stacks children in collection order. Each child gets x = 0, the container's full width,
        /// and a y equal to the summed heights of the children before it, with no gap. For example,
        /// children 16, 60 and 23 high land at y = 0, 16 and 76.
        /// </summary>
        public void Rearrange()
        {
            if (Container == null) return;
            int x = 0;
            int y = 0;
            int width = Container.Width;

            foreach (Control ctr in Container.Controls)
            {
                ctr.Width = width;
                ctr.Location = new System.Drawing.Point(x, y);
                y += ctr.Height;
            }
        }
 
        /// <summary>
        /// The group gets no Name, so GetControlByName cannot find it by its label.
        /// </summary>
        public CGroup AddGroup(string _label)
        {
            if (Container == null) return null;
            CGroup grp = new CGroup();
            grp.GroupText = _label;
            grp.Parent = Container;
            grp.Show();
            return grp;

        }

        /// <summary>
        /// add a new slider with outer value range
        /// </summary>
        public CScrollBar AddScrollbar(int height, string label, double min, double max, double val, bool isInt)
        {
            if (Container == null) return null;
            CScrollBar sb = new CScrollBar();
            sb.IsInteger = isInt;
            sb.Min = min;
            sb.Max = max;
            sb.Value = val;

            sb.LabelText = label;
            // The label text becomes the Name, which is the key that SetValue and GetControlByName
            // look up.
            sb.Name = label;
            sb.Height = height;

            sb.Font = theFont;
            sb.Parent = Container;
            sb.Show();
            return sb;
        }

        /// <summary>
        /// A caption label is added first, so in the stack it sits directly above the box. The box
        /// takes the bare label text as its Name and gets the text-box color.
        /// </summary>
        public CTextBox AddTextBox(int height ,string label, string text)
        {
            if (Container == null) return null;
            Label lbl = AddLabel(16, label);
            CTextBox tb = new CTextBox();
            tb.Height = height;
            tb.Text = text;
            tb.Name = label;
            tb.BackColor = textBoxColor;
            tb.Parent = Container;

            tb.Font = theFont;
            tb.Show();
            return tb;
        }

        /// <summary>
        /// The caption is named with the label plus "_label" to keep it apart from the input
        /// control named with the bare label; its height is set to 16.
        /// </summary>
        public Label AddLabel(int height, string label)
        {
            if (Container == null) return null;
            Label lbl = new Label();
            lbl.Name = label+"_label";
            lbl.Text = label;
            lbl.Height = 16;
            lbl.Parent = Container;

            lbl.Font = theFont;
            lbl.Show();
            return lbl;
        }

        /// <summary>
        /// Buttons are flat and borderless, with the button color and the builder font.
        /// </summary>
        public Button AddButton(int height, string label)
        {
            if (Container == null) return null;
            Button bt = new Button();
            bt.Name = label;
            bt.Text = label;
            bt.BackColor = buttonColor;
            bt.Font = theFont;
            bt.FlatAppearance.BorderSize = 0;
            bt.FlatStyle = FlatStyle.Flat;
            bt.Parent = Container;
            return bt;

        }

        /// <summary>
        /// Styled like AddButton: flat, borderless, with the button color and the builder font.
        /// </summary>
        public CCheckBox AddCheckButton(int height, string label)
        {
            if (Container == null) return null;
            CCheckBox cb = new CCheckBox();
            cb.Name = label;
            cb.Text = label;
            cb.BackColor = buttonColor;
            cb.Font = theFont;
            cb.FlatAppearance.BorderSize = 0;
            cb.FlatStyle = FlatStyle.Flat;
            cb.Parent = Container;
            return cb;

        }

        /// <summary>
        /// Like AddTextBox, a caption label is added first so it sits just above the list in the
        /// stack; the list gets the text-box color.
        /// </summary>
        public CListBox AddListbox(int height, string label)
        {
            if (Container == null) return null;
            Label lbl = AddLabel(16, label);
            CListBox lb = new CListBox();
            lb.Height = height;
            lb.Name = label;
            lb.BackColor = textBoxColor;
            lb.Parent = Container;

            lb.Font = theFont;
            lb.Show();
            return lb;
        }
    }
}
#endregion
