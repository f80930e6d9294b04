using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// Button that shows its Child in TargetPanel instead of beside itself. A click shows the
    /// child in place of whatever the target panel held; a second click takes it away again.
    /// </summary>
    public class PopButton : Button
    {
        public Panel TargetPanel;
        public UIElement Child;

        public PopButton()
        {
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (TargetPanel == null || Child == null)
            {
                return;
            }
            if (TargetPanel.Children.Contains(Child))
            {
                TargetPanel.Children.Remove(Child);
                return;
            }
            // The target panel is shared by the pop buttons of a context, so one child shows at a
            // time.
            TargetPanel.Children.Clear();
            TargetPanel.Children.Add(Child);
        }
    }
}
