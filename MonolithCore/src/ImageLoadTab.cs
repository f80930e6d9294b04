/*
 * Builds a one-row WPF grid used as a labeled file entry, with a 24×24 thumbnail, a button showing
 * the label, and a CCheckBox. The three controls are public fields, so the owner can fill the
 * thumbnail, handle the button and read the check box after construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPFControlExtensions;

namespace MonolithCore
{
  public class ImageLoadTab : Grid
  {
    public Button FileNameButton;
    public Image ImageThumb;
    public CCheckBox CheckBox;

    public ImageLoadTab(string _label)
    {
      var column0 = new ColumnDefinition();
      // The outer columns use Auto and size to their content, the thumbnail and the check box. The
      // Star middle column takes all remaining width, so the button stretches.
      column0.Width = new GridLength(1, GridUnitType.Auto);
      var column1 = new ColumnDefinition();
      column1.Width = new GridLength(1, GridUnitType.Star);
      var column2 = new ColumnDefinition();
      column2.Width = new GridLength(1, GridUnitType.Auto);
      
      this.ColumnDefinitions.Add(column0);
      this.ColumnDefinitions.Add(column1);
      this.ColumnDefinitions.Add(column2);

      FileNameButton = new Button();
      FileNameButton.Content = _label;
      this.Children.Add(FileNameButton);
      // Column placement comes from Grid.SetColumn, not from the order of Children.Add, so the
      // thumbnail still lands leftmost even though it is added second.
      Grid.SetColumn(FileNameButton, 1);

      ImageThumb = new Image();
      ImageThumb.Width = 24;
      ImageThumb.Height = 24;
      ImageThumb.Stretch = Stretch.Uniform;
      this.Children.Add(ImageThumb);
      Grid.SetColumn(ImageThumb, 0);
      
      CheckBox = new CCheckBox();
      this.Children.Add(CheckBox);
      Grid.SetColumn(CheckBox, 2);
    }
  }
}
