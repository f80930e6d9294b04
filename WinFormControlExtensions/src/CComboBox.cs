/*
 * A combo box that takes its colors from UISettings in the constructor. Its background switches to
 * the hover color while the pointer is over it and back to the active background color when the
 * pointer leaves.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WinFormControlExtensions
 {
 public class CComboBox:ComboBox
  {
  private IContainer components;

  public CComboBox():base()
   {
   InitializeComponent();
   BackColor = UISettings.ActiveBackColor;
   // DropDownList limits the selection to the listed items; free text cannot be typed.
   DropDownStyle = ComboBoxStyle.DropDownList;
   ForeColor = UISettings.ActiveTextColor;
   }

  protected override void OnMouseEnter(EventArgs e)
   {
   BackColor = UISettings.HoverColor;
   base.OnMouseEnter(e);
   }

  protected override void OnMouseLeave(EventArgs e)
   {
   BackColor = UISettings.ActiveBackColor;
   base.OnMouseLeave(e);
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
