/*
 * Wraps a WPF Expander as the control's whole content and passes HeaderContent, ClientContent and
 * Expanded straight through to its Header, Content and IsExpanded, keeping no state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    /// <summary>
    /// Collapsible section: HeaderContent stays visible and ClientContent shows while Expanded.
    /// Starts collapsed.
    /// </summary>
    public class CExpandControl : UserControl
    {
        private Expander mExpander = new Expander();

        public CExpandControl()
        {
            Content = mExpander;
        }

        public object HeaderContent
        {
            get { return mExpander.Header; }
            set { mExpander.Header = value; }
        }

        public UIElement ClientContent
        {
            // Content that is not a UIElement reads back as null.
            get { return mExpander.Content as UIElement; }
            set { mExpander.Content = value; }
        }

        public bool Expanded
        {
            get { return mExpander.IsExpanded; }
            set { mExpander.IsExpanded = value; }
        }
    }
}
