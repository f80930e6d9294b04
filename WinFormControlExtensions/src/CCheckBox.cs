/*
 * A check box that mirrors its Checked state into a Value property and takes part in the
 * Extentions property wiring as an ICOListener. Every check-state change, whether from a click or
 * from COValueChanged, passes through OnCheckStateChanged. That method copies Checked into Value,
 * whose setter publishes it through _SETPROP. Painting replaces the standard look with a solid
 * fill, the text with " on" or " off" appended, and a small square near the top right that is
 * filled when checked.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormControlExtensions
 {
 public class CCheckBox:CheckBox, ICOListener
  {
  private IContainer components;

  /// <summary>
  /// A plain public field; CheckBox has no AutoScaleMode member of its own, and InitializeComponent
  /// assigns this field the same value.
  /// </summary>
  public System.Windows.Forms.AutoScaleMode AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

  public CCheckBox():base()
   {
   InitializeComponent();
   }

  public Boolean Value
   {
   get
    {
    return (Checked);
    }
   set
    {
    Checked = value;
    // Runs on every assignment, including the one in OnCheckStateChanged, so each check-state
    // change is published.
    Extentions._SETPROP(this, "Value", value);
    }
   }

  public void WireTo(Object _object, string _property)
   {
   Extentions._WIREPROP(this, "Value", _object, _property);
   }

  public void COValueChanged(string _PropertyName)
   {
   // The property name passed in is not used; raising the check-state change runs the Value setter
   // again with the current Checked state.
   OnCheckStateChanged(new EventArgs()); 
   }

  protected override void OnCheckStateChanged(EventArgs e)
   {
   Value = Checked;
   base.OnCheckStateChanged(e);
   }

  protected override void OnMouseEnter(EventArgs eventargs)
   {
   base.OnMouseEnter(eventargs);
   }

  protected override void OnMouseLeave(EventArgs eventargs)
   {
   base.OnMouseLeave(eventargs);
   }

  protected override void OnPaint(PaintEventArgs pevent)
   {
   pevent.Graphics.FillRectangle(new SolidBrush(UISettings.ActiveButtonColor), this.ClientRectangle);

   Rectangle check;
   check = ClientRectangle;
   // The box is 8x8 pixels, 10 from the right edge and 2 from the top; e.g. at width 100 it spans
   // x=90 to 98.
   check.X = Width - 10;
   check.Width = 8;
   check.Y = 2;
   check.Height = 8;

   if (Checked)
    {
    pevent.Graphics.DrawString(Text + " on", Font, new SolidBrush(UISettings.ActiveTextColor),
     ClientRectangle);
    pevent.Graphics.FillRectangle(Brushes.Black, check);
    }
   else
    {
    pevent.Graphics.DrawString(Text + " off", Font, new SolidBrush(UISettings.ActiveTextColor),
     ClientRectangle);
    pevent.Graphics.DrawRectangle(Pens.Black, check);
    }
   }

  #region Component Designer generated code

  /// <summary> 
  /// Required method for Designer support - do not modify 
  /// the contents of this method with the code editor.
  /// </summary>
  protected override void Dispose(bool disposing)
   {
   if (disposing && (components != null))
    {
    components.Dispose();
    }
   base.Dispose(disposing);
   }

  private void InitializeComponent()
   {
   components = new System.ComponentModel.Container();
   this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
   }

  #endregion
  }
 }
