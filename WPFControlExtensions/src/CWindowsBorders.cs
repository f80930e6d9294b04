using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HelperFrameworks
{
    /// <summary>
    /// Frame of a borderless dialog: a title bar holding the title text and a close button, over
    /// the client area. Dragging the title bar moves the window it sits in. The close button only
    /// raises OnCloseButtonPressed; the owner of the frame decides what closing means.
    /// </summary>
    public class CWindowsBorders : Border
    {
        public delegate void CloseButtonPressedHandler(CWindowsBorders sender);
        public event CloseButtonPressedHandler OnCloseButtonPressed;

        private DockPanel TitleBar = new DockPanel();
        private TextBlock TitleBlock = new TextBlock();
        private Button CloseButton = new Button();
        private ContentPresenter ClientPresenter = new ContentPresenter();

        public CWindowsBorders()
        {
            Background = SystemColors.ControlBrush;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);

            TitleBar.Background = SystemColors.ActiveCaptionBrush;
            CloseButton.Content = "x";
            CloseButton.Width = 20;
            CloseButton.Margin = new Thickness(2);
            DockPanel.SetDock(CloseButton, Dock.Right);
            TitleBlock.Margin = new Thickness(4, 2, 4, 2);
            TitleBlock.VerticalAlignment = VerticalAlignment.Center;
            TitleBar.Children.Add(CloseButton);
            TitleBar.Children.Add(TitleBlock);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(TitleBar, Dock.Top);
            root.Children.Add(TitleBar);
            // The last child fills what the title bar leaves.
            root.Children.Add(ClientPresenter);
            Child = root;

            CloseButton.Click += new RoutedEventHandler(CloseButton_Click);
            TitleBar.MouseLeftButtonDown += new MouseButtonEventHandler(TitleBar_MouseLeftButtonDown);
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (OnCloseButtonPressed != null)
            {
                OnCloseButtonPressed(this);
            }
        }

        void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The close button handles its own press, so this only runs for the bar itself.
            Window w = Window.GetWindow(this);
            if (w != null)
            {
                w.DragMove();
            }
        }

        public string TitleText
        {
            get { return TitleBlock.Text; }
            set { TitleBlock.Text = value; }
        }

        public UIElement ClientContent
        {
            get { return ClientPresenter.Content as UIElement; }
            set { ClientPresenter.Content = value; }
        }

        public bool IsCloseButtonVisible
        {
            get { return CloseButton.Visibility == Visibility.Visible; }
            set { CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Thickness of the frame drawn around title bar and client area.
        /// </summary>
        public Thickness BorderSize
        {
            get { return BorderThickness; }
            set { BorderThickness = value; }
        }
    }
}
