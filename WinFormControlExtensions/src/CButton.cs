/*
 * Draws a flat button whose whole face is painted here rather than by the base class. Mouse enter
 * and leave only set a flag, and OnPaint reads it to pick the hover or active color. The text is
 * placed on top, inset from the left by half the button's height.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormControlExtensions
 {
 public class CButton:Button
  {
  private IContainer components;

  public CButton():base()
   {
   InitializeComponent();
   }

  private bool mousein;
  protected override void OnMouseEnter(EventArgs e)
   {
   mousein = true;
   base.OnMouseEnter(e);
   }

  protected override void OnMouseLeave(EventArgs e)
   {
   mousein = false;
   base.OnMouseLeave(e);
   }

  /// <summary>
  /// Left empty so the base class paints no background; OnPaint fills the entire client rectangle
  /// itself.
  /// </summary>
  protected override void OnPaintBackground(PaintEventArgs pevent)
   {
   }
  protected override void OnPaint(PaintEventArgs pevent)
   {
   Brush c;
   pevent.Graphics.FillRectangle(new SolidBrush(UISettings.GroupBack), ClientRectangle);

   // The flag is only read when painting, so the hover color shows from the next repaint onwards.
   if (mousein)
    {
    c = new SolidBrush(UISettings.HoverColor);
    }
   else
    {
    c = new SolidBrush(UISettings.ActiveButtonColor);
    }

   pevent.Graphics.FillRectangle(c, ClientRectangle); 

   SizeF textsize = pevent.Graphics.MeasureString(Text, Font);
   RectangleF textrect = new RectangleF();
   // The text starts half a height in from the left and is the width minus the height, leaving
   // half a height free on each side; e.g. an 80x20 button gets text at x=10, 60 wide, centred
   // vertically by the measured text height.
   textrect.X = (float)this.Height * 0.5f;
   textrect.Y = (this.Height - textsize.Height) * 0.5f;
   textrect.Width = (float)(this.Width - this.Height);
   textrect.Height = textsize.Height;

   pevent.Graphics.DrawString(this.Text, this.Font, new SolidBrush(UISettings.ActiveTextColor),
     textrect);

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
   }

  #endregion
  }
 }
