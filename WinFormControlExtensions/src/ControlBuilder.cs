/*
 * Stacks controls vertically inside a root container or inside a parent given as a Control or by
 * name. Each Add method creates a control, sets its own values, and then calls AddControl.
 * AddControl puts the control below the lowest existing child, optionally with a Label above or
 * beside it. It then attaches a ControlBuilderTag, which sets the horizontal position and width on
 * each layout of the parent.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace WinFormControlExtensions
	{
	public class ControlBuilder
		{
		public System.Windows.Forms.Control Root;


		public ControlBuilder(System.Windows.Forms.Control _root)
			{
			Root = _root;
			}

		private Control GetControlByName(string _controlName)
			{
			Control[] found;
			// Both an empty name and a name that is not found fall back to Root.
			if (_controlName == "")
				return (Root);

			//Note: the "true" argument below tells the find function to do a
			//recursive search. So if you have multiple groups, it will allow you
			// to put controls into the groups.

			found = Root.Controls.Find(_controlName, true);
			if (found == null)
				return (Root);
			if (found.Length == 0)
				return (Root);
			return (found[0]);
			}

		public void AddControl(Control _control, object _parent, string _name, string _label, int _height, int _width, bool _sideLabel)
			{
			Control parent = null;
			Label label = null;
			int top;

			if (_parent != null)
				{
				if (_parent is Control)
					parent = (Control)_parent;
				else if (_parent is string)
					parent = GetControlByName((string)_parent);
				}
			else
				parent = Root;

			_control.Name = _name;

			//Find the top control, and track the top as we add. This is a really simple
			//layout engine.

			top = 0;
			// top ends at the largest Bottom among existing children, so the new control goes
			// under all of them; e.g. children ending at 40 and 75 give a top of 75.
			foreach (Control c in parent.Controls)
				{
				if (top <= c.Bottom)
					top = c.Bottom;
				}

			if (_label != "")
				{
				label = new Label();
				label.Text = _label;
				label.Top = top;
				// A side label shares the control's row and height, while a top label is 15 high
				// and pushes the control down by that amount.
				if (_sideLabel == true)
					label.Height = _height;
				else
					{
					label.Height = 15;
					top += label.Height;
					}
				parent.Controls.Add(label);
				}

			// e.g. with top 75 and a top label, the label sits at 75 and the control at 90 plus
			// Verticalspacing.
			_control.Top = top + UISettings.Verticalspacing;

			if (label != null)
				{
				if (_sideLabel != false)
					_control.Height = Math.Max(_height, label.Height);
				else
					_control.Height = _height;
				}
			else
				_control.Height = _height;

			parent.Controls.Add(_control);
			// The tag stores itself in the control's Tag and subscribes to the parent's Layout
			// event, so no reference to it is kept here.
			new ControlBuilderTag(_control, label, _height, _width, _sideLabel);
			}

		public CGroup AddGroup(object _parent, string _name, string _label, int _height, int _width)
			{
			CGroup g = new CGroup();

			g.GroupText = _label;

			// The group itself gets an empty name and its ClientPanel takes the given name, so a
			// later lookup by that name finds the inner panel and puts controls into the group's
			// client area.
			AddControl(g, _parent, _name, "", _height, _width, false);
			g.Name = "";
			g.ClientPanel.Name = _name;
			return (g);
			}

		public CScrollBar AddScrollBar(object _parent, string _label, int _height, int _width, double _value, double _min, double _max, bool _integer)
			{
			CScrollBar sb;
			sb = new CScrollBar();
			sb.LabelText = _label;
			sb.Min = _min;
			sb.Max = _max;
			sb.IsInteger = _integer;
			sb.Value = _value;
			// Scroll bars, buttons and check boxes pass an empty label, so no separate Label is
			// created for them.
			AddControl(sb, _parent, "", "", _height, _width, false);
			return (sb);
			}

		public CButton AddButton(object _parent, string _label, int _height, int _width)
			{
			CButton cb;
			cb = new CButton();
			cb.Text = _label;
			AddControl(cb, _parent, "", "", _height, _width, false);
			return (cb);
			}

		public CCheckBox AddCheckBox(object _parent, string _label, int _height, int _width, bool _checked)
			{
			CCheckBox cb;
			cb = new CCheckBox();
			cb.Checked = _checked;
			cb.Text = _label;
			AddControl(cb, _parent, "", "", _height, _width, false);
			return (cb);
			}

		public CListBox AddList(object _parent, string _label, int _height, int _width, bool _sideLabel)
			{
			CListBox l;
			l = new CListBox();
			AddControl(l, _parent, "", _label, _height, _width, _sideLabel);
			return (l);
			}

		public CComboBox AddComboBox(object _parent, string _label, int _height, int _width, bool _sideLabel)
			{
			CComboBox cb;
			cb = new CComboBox();
			AddControl(cb, _parent, "", _label, _height, _width, _sideLabel);
			return (cb);
			}

		public CTextBox AddTextBox(object _parent, string _label, int _height, int _width, bool _sideLabel, string _value)
			{
			CTextBox tb;
			tb = new CTextBox();
			tb.BorderStyle = System.Windows.Forms.BorderStyle.None;
			tb.Text = _value;
			AddControl(tb, _parent, "", _label, _height, _width, _sideLabel);
			return (tb);
			}

		public CTextBox AddNumberTextBox(object _parent, string _label, int _height, int _width, bool _sideLabel, double _value, double _min, double _max, bool _integer)
			{
			CTextBox tb;
			tb = new CTextBox();
			tb.BorderStyle = System.Windows.Forms.BorderStyle.None;
			tb.Min = _min;
			tb.Max = _max;
			tb.IsInteger = _integer;
			// The number is stored in its string form, formatted by ToString with the current
			// culture.
			tb.Value = _value.ToString();
			AddControl(tb, _parent, "", _label, _height, _width, _sideLabel);
			return (tb);
			}

		public CColor AddColor(object _parent, string _label, int _height, int _width, bool _sideLabel, Color _color, bool _horizontal)
			{
			CColor cc;

			cc = new CColor();
			// Color channels from 0 to 255 are scaled to 0 to 1; e.g. 128 becomes about 0.502.
			cc.R = (double)_color.R / 255.0;
			cc.G = (double)_color.G / 255.0;
			cc.B = (double)_color.B / 255.0;
			cc.A = (double)_color.A / 255.0;
			cc.IsHorizontalBar = _horizontal;
			AddControl(cc, _parent, "", _label, _height, _width, _sideLabel);

			return (cc);
			}
		}
	}
