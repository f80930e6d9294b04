/*
 * Lets the user change a numeric variable by dragging sideways on its text. A left press on an
 * element bound to an EVVariableDef captures the mouse and records the start position and value.
 * Each mouse move sets the value from the horizontal offset, clamped to the variable's range.
 * Releasing the button ends the drag and clears the shown variable.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MonolithCore
{
    /// <summary>
    /// Interaction logic for EvaluatorControl.xaml
    /// </summary>
    public partial class EvaluatorControl : UserControl
    {
        double value0;
        Point pos0;
        EVVariableDef variable;
        public EvaluatorControl()
        {
            InitializeComponent();
        }

        private void textblock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
                return;

            FrameworkElement o = sender as FrameworkElement;
            if (o == null) return;

            var data = o.DataContext as EVVariableDef;
            if (data == null) return;

            CaptureMouse();
            pos0 = e.GetPosition(this);
            Cursor = Cursors.ScrollWE;
            variable = data;
            // During the drag each value is computed from this start value, not added up step by
            // step.
            value0 = variable.Value;
            e.Handled = true;

            textview.Content = data;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (variable != null)
            {
                Point p = e.GetPosition(this);

                double scale = 0.005;
                // Each pixel moves the value by 0.5% of the range. With Min 0 and Max 10, dragging
                // 100 pixels right adds 100 * 0.005 * 10 = 5, so 200 pixels covers the whole
                // range.
                double val = (value0 + (p.X - pos0.X) * scale * (variable.Max - variable.Min));

                if (val < variable.Min) val = variable.Min;
                if (val > variable.Max) val = variable.Max;

                variable.Value = val;
                e.Handled = true;
                return;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (variable != null)
            {
                Cursor = Cursors.Arrow;
                // Releases the capture taken on mouse down. Clearing variable makes later moves
                // fall through to the base handler again.
                ReleaseMouseCapture();
                variable = null;
                textview.Content = null;
                e.Handled = true;
                return;
            }

            base.OnMouseUp(e);
            
        }
    }
}
