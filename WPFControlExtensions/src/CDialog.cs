using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using HelperFrameworks;

namespace WPFControlExtensions
{
    /// <summary>
    /// Borderless floating window whose frame (title, close button, client area) is BorderGrid.
    /// The close button only raises OnCloseButtonPressed; subclasses and owners decide whether it
    /// hides, cancels or gathers the dialog.
    /// </summary>
    public class CDialog : Window, INotifyPropertyChanged
    {
        public delegate void CloseButtonPressedHandler(CDialog sender);
        public event CloseButtonPressedHandler OnCloseButtonPressed;

        public CWindowsBorders BorderGrid = new CWindowsBorders();
        public System.Windows.Forms.Form OwnerForm;

        /// <summary>
        /// Scales the frame, not the window: WPF allows no transform on a Window itself, so a
        /// gathered dialog keeps its window size and is drawn smaller inside it.
        /// </summary>
        protected ScaleTransform mScaleTransform = new ScaleTransform(1, 1);

        public CDialog()
        {
            AllowsTransparency = true;
            WindowStyle = WindowStyle.None;
            Background = new SolidColorBrush(Color.FromArgb(0, 200, 200, 200));
            Background.Freeze();
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;

            // Lets keyboard input reach this window while it runs modeless under a Windows Forms
            // message loop.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

            BorderGrid.RenderTransform = mScaleTransform;
            Content = BorderGrid;
            BorderGrid.OnCloseButtonPressed += delegate(CWindowsBorders sen) { CloseButtonPressed(); };
            IsVisibleChanged += delegate(object sender, DependencyPropertyChangedEventArgs e) { NotifyPropertyChanged("CIsVisible"); };
        }

        protected void CloseButtonPressed()
        {
            if (OnCloseButtonPressed != null)
            {
                OnCloseButtonPressed(this);
            }
        }

        public string TitleText
        {
            get { return BorderGrid.TitleText; }
            set
            {
                BorderGrid.TitleText = value;
                NotifyPropertyChanged("TitleText");
            }
        }

        public virtual UIElement ClientContent
        {
            get { return BorderGrid.ClientContent; }
            set
            {
                BorderGrid.ClientContent = value;
                NotifyPropertyChanged("ClientContent");
            }
        }

        public bool IsCloseButtonVisible
        {
            get { return BorderGrid.IsCloseButtonVisible; }
            set
            {
                BorderGrid.IsCloseButtonVisible = value;
                NotifyPropertyChanged("IsCloseButtonVisible");
            }
        }

        public double ScaleX
        {
            get { return mScaleTransform.ScaleX; }
            set
            {
                mScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(value, ScaleDuration));
                NotifyPropertyChanged("ScaleX");
            }
        }

        public double ScaleY
        {
            get { return mScaleTransform.ScaleY; }
            set
            {
                mScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(value, ScaleDuration));
                NotifyPropertyChanged("ScaleY");
            }
        }

        /// <summary>
        /// Bindable visibility (e.g. to a check box): setting it shows or hides through CShow and
        /// CHide, so subclass overrides run.
        /// </summary>
        public bool CIsVisible
        {
            get { return IsVisible; }
            set
            {
                if (value == true)
                {
                    CShow();
                }
                else
                {
                    CHide();
                }
            }
        }

        public virtual void CShowAtMouse()
        {
            double CXmouse = System.Windows.Forms.Control.MousePosition.X;
            double CYmouse = System.Windows.Forms.Control.MousePosition.Y;

            CShow(CXmouse, CYmouse);
        }

        /// <summary>
        /// Shows the dialog where it is; goes through the positioned overload so overrides of
        /// that one apply to every show.
        /// </summary>
        public virtual void CShow()
        {
            CShow(-1.0d, -1.0d);
        }

        /// <summary>
        /// A negative coordinate leaves the window's position on that axis as it is.
        /// </summary>
        public virtual void CShow(double _x = -1.0d, double _y = -1.0d)
        {
            if (_x >= 0)
            {
                Left = _x;
            }
            if (_y >= 0)
            {
                Top = _y;
            }
            Show();
            Activate();
        }

        public virtual void CHide()
        {
            Hide();
        }

        public virtual void Dismiss()
        {
            CHide();
        }

        public virtual void SetOwner(System.Windows.Forms.Form _form)
        {
            OwnerForm = _form;
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            // Makes the form the Win32 owner, so this window stays above the form and is hidden
            // with it when the form is minimized.
            windowInteropHelper.Owner = _form.Handle;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        protected static Duration ScaleDuration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
    }
}
