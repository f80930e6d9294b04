using System.Windows;
using System.Windows.Controls;

namespace MonolithCore
{
    /// <summary>
    /// Stack of small settings rows. Each row is a grid whose columns take the star widths given
    /// to it, with the control placed in one of those columns.
    /// </summary>
    public class CMultiStack : StackPanel
    {
        public CMultiStack()
        {
        }

        /// <summary>
        /// Adds a row of columns with star widths _columns and a button in column _column.
        /// </summary>
        public Button AddButton(string _name, int[] _columns, int _column)
        {
            Button b = new Button();
            b.Content = _name;
            AddRow(b, _columns, _column);
            return b;
        }

        public Label AddLabel(string _name)
        {
            Label l = new Label();
            l.Content = _name;
            Children.Add(l);
            return l;
        }

        void AddRow(UIElement _control, int[] _columns, int _column)
        {
            Grid g = new Grid();
            foreach (int w in _columns)
            {
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(w, GridUnitType.Star);
                g.ColumnDefinitions.Add(cd);
            }
            Grid.SetColumn(_control, _column);
            g.Children.Add(_control);
            Children.Add(g);
        }
    }
}
