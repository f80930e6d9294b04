/*
 * Provides a borderless, topmost, transparent WPF window that hosts a WindowsManagerControl and
 * manages a list of other windows registered with it. The gather button shrinks each visible
 * CDialog to half scale, records its position in the attached GatherPoint property and stacks it
 * below this window; expand, clicking a gathered dialog, or dragging this window moves those
 * dialogs back or along. The IsGathered attached property is the shared state that every gather,
 * expand and arrange step reads and writes. Minimize, maximize and close act on a WinForms form,
 * but only after SetOwner has stored it in OwnerForm.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace WPFControlExtensions
{
    public class CWindowManager : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Holds both WPF windows and WinForms forms, but every loop filters with
        /// OfType&lt;Window&gt;, so forms added through AddForm are never gathered, expanded or
        /// arranged.
        /// </summary>
        List<object> ManagedWindows = new List<object>();

        public WindowsManagerControl mMain;
        public WindowsManagerControl Main
        {
            get { return mMain; }
            set
            {
                mMain = value;
                NotifyPropertyChanged("Main");
            }
        }
        protected ScaleTransform mScaleTransform;
        public ScaleTransform ScaleTransform
        {
            get { return mScaleTransform; }
            set
            {
                mScaleTransform = value;
                NotifyPropertyChanged("ScaleTransform");
            }
        }
        /// <summary>
        /// Reading returns the transform's current, possibly mid-animation value; setting animates
        /// toward the new value over ScaleDuration and keeps it when the animation ends.
        /// </summary>
        public double ScaleX
        {
            get
            {
                return ScaleTransform.ScaleX;
            }
            set
            {
                ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(value, ScaleDuration));
                NotifyPropertyChanged("ScaleX");
            }
        }
        public double ScaleY
        {
            get
            {
                return ScaleTransform.ScaleY;
            }
            set
            {
                ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(value, ScaleDuration));
                NotifyPropertyChanged("ScaleY");
            }
        }

        /// <summary>
        /// Per-window flag read and written by GatherWindow, ExpandWindow, ArrangeGatheredWindows
        /// and the mouse and close handlers; defaults to false, so a newly added window counts as
        /// expanded.
        /// </summary>
        public static readonly DependencyProperty IsGatheredProperty =
            DependencyProperty.RegisterAttached("IsGathered", typeof(bool), typeof(CWindowManager), new FrameworkPropertyMetadata(false));

        public static void SetIsGathered(UIElement element, bool value)
        {
            element.SetValue(IsGatheredProperty, value);
        }
        public static bool GetIsGathered(UIElement element)
        {
            return (bool)(element.GetValue(IsGatheredProperty));
        }

        /// <summary>
        /// Screen position a window had when it was gathered, which ExpandWindow moves it back to;
        /// defaults to (0,0).
        /// </summary>
        public static readonly DependencyProperty GatherPointProperty =
    DependencyProperty.RegisterAttached("GatherPoint", typeof(Point), typeof(CWindowManager), new FrameworkPropertyMetadata(new Point(0,0)));

        public static void SetGatherPoint(UIElement element, Point value)
        {
            element.SetValue(GatherPointProperty, value);
        }

        public static Point GetGatherPoint(UIElement element)
        {
            return (Point)(element.GetValue(GatherPointProperty));
        }



        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
        }

        public string TitleText
        {
            get
            {
                // Reads and writes the title label inside Main, so Main must be set, which the
                // constructor does.
                return (string)Main.TitleLabel.Content;
            }
            set
            {
                Main.TitleLabel.Content = value;
                NotifyPropertyChanged("TitleText");
            }
        }

        public bool CIsVisible
        {
            get
            {
                return IsVisible;
            }
            // Goes through CShow and CHide rather than setting Visibility, so showing plays the
            // grow and fade-in animation.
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
                NotifyPropertyChanged("CIsVisible");
            }
        }


        public CWindowManager()
        {
            Main = new WindowsManagerControl();
            Content = Main;
            // A fully transparent background (alpha 0) together with AllowsTransparency and no
            // window style leaves only the hosted control visible.
            AllowsTransparency = true;
            WindowStyle = WindowStyle.None;
            Background = new SolidColorBrush(Color.FromArgb(0, 200, 200, 200));
            Background.Freeze();
            Topmost = true;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            BorderThickness = new Thickness(0);
            SizeToContent = SizeToContent.WidthAndHeight;

            // Lets this WPF window receive keyboard input while it is shown modelessly from a
            // Windows Forms message loop.
            System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(this);

            // The same transform instance is the render transform that CShow, ScaleX and ScaleY
            // animate.
            ScaleTransform = new ScaleTransform(1, 1);
            RenderTransform = ScaleTransform;

            // Moving this window re-stacks gathered dialogs at once, without animation, so they
            // follow a drag.
            LocationChanged += new EventHandler(CWindowManager_LocationChanged);

            // The gather button uses the preview (tunnelling) event while the other buttons use
            // the bubbling one.
            Main.GatherButton.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GatherButton_MouseDown);
            Main.ExpandButton.MouseLeftButtonDown += new MouseButtonEventHandler(ExpandButton_MouseLeftButtonDown);
            Main.CloseButton.MouseLeftButtonDown += new MouseButtonEventHandler(CloseButton_MouseLeftButtonDown);
            Main.MinimizeButton.MouseLeftButtonDown += new MouseButtonEventHandler(MinimizeButton_MouseLeftButtonDown);
            Main.MaximizeButton.MouseLeftButtonDown += new MouseButtonEventHandler(MaximizeButton_MouseLeftButtonDown);

            NotifyPropertyChanged("ClientContent");
        }


        void MaximizeButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            
            // Releases any mouse capture this window holds before acting on the owner form; with
            // no owner set the click is only consumed.
            ReleaseMouseCapture();
            if (OwnerForm != null)
            {
                // Toggles the owner form between maximized and normal.
                if (OwnerForm.WindowState == System.Windows.Forms.FormWindowState.Maximized)
                {
                    OwnerForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
                }
                else
                {
                    OwnerForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                }
            }
            e.Handled = true;
        }

        void MinimizeButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            ReleaseMouseCapture();
            if (OwnerForm != null)
            {
                OwnerForm.WindowState = System.Windows.Forms.FormWindowState.Minimized; 
            }
            e.Handled = true;
        }

        void CloseButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ReleaseMouseCapture();           
            if (OwnerForm != null)
            {
                // Asks for confirmation in a popup at the mouse position; the owner form is closed
                // only when OK is chosen, and without an owner nothing appears.
                CDialogPopupOkCancel d = new CDialogPopupOkCancel();
                d.TitleText = "Close Application?";
                TextBlock tb = new TextBlock();
                tb.Background = Brushes.White;
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Text = "confirm application shutdown";
                d.ClientContent = tb;
                d.CShowAtMouse();
                d.OnOKSelected +=new CDialogPopupOkCancel.OKSelectedHandler((o) =>
                {
                    OwnerForm.Close();

                });
            }
        }

        void ExpandButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            ReleaseMouseCapture();
            // ExpandWindow itself skips windows that are hidden or not gathered, so only gathered
            // dialogs move.
            foreach (Window w in ManagedWindows.OfType<Window>())
            {
                ExpandWindow(w);
            }
        }

        void CWindowManager_LocationChanged(object sender, EventArgs e)
        {
            ArrangeGatheredWindows(false);
        }

        void GatherButton_MouseDown(object sender, MouseButtonEventArgs e)
        {

            e.Handled = true;
            ReleaseMouseCapture();
            
            foreach (Window w in ManagedWindows.OfType<Window>())
            {
                // Only visible windows are gathered; hidden ones keep their state.
                if (w.IsVisible)
                {
                    GatherWindow(w);
                }
            }
            // Animates the freshly gathered windows into their stacked positions.
            ArrangeGatheredWindows(true);
        }

        /// <summary>
        /// Does nothing for null, hidden or non-gathered windows, and only CDialog windows are
        /// restored.
        /// </summary>
        public void ExpandWindow(Window w)
        {
            if (w == null)
            {
                return;
            }
            if (!w.IsVisible)
            {
                return;
            }
            if (GetIsGathered(w) == false)
            {
                return;
            }
            if (w is CDialog)
            {
                {
                    CDialog cw = w as CDialog;
                    cw.ScaleX = 1.0;
                    cw.ScaleY = 1.0;
                    CWindowManager.SetIsGathered(cw, false);

                    Point gp = CWindowManager.GetGatherPoint(cw);
                    double fromX = cw.Left;
                    double fromY = cw.Top;
                    // Setting Left and Top to the gather point first means that when the
                    // FillBehavior.Stop animations end, the properties fall back to these base
                    // values, so the window rests at the gather point.
                    cw.Left = gp.X;
                    cw.Top = gp.Y;
                    cw.BeginAnimation(Window.LeftProperty, new DoubleAnimation(fromX, gp.X, ScaleDuration, FillBehavior.Stop));
                    cw.BeginAnimation(Window.TopProperty, new DoubleAnimation(fromY, gp.Y, ScaleDuration, FillBehavior.Stop));
                }
            }
        }


        /// <summary>
        /// Only a visible CDialog that is not already gathered is changed, so repeating the call
        /// keeps the first recorded position.
        /// </summary>
        public void GatherWindow(Window w)
        {
            if (w == null)
            {
                return;
            }
            if (!w.IsVisible)
            {
                return;
            }
            if (w is CDialog)
            {
                CDialog cw = w as CDialog;
                if (CWindowManager.GetIsGathered(w) == false)
                {
                    CWindowManager.SetIsGathered(w, true);
                    // Records the current position before the window is moved, so ExpandWindow can
                    // return it there.
                    CWindowManager.SetGatherPoint(w, new Point(w.Left, w.Top));
                    cw.ScaleX = 0.5;
                    cw.ScaleY = 0.5;
                }
            }
        }
        /// <summary>
        /// Stacks gathered, visible windows under this window, left-aligned when this window's Left
        /// is in the left half of the primary screen and right-aligned otherwise; each next window
        /// sits half its ActualHeight lower, matching the 0.5 scale GatherWindow sets. For example,
        /// with Top 100 and ActualHeight 40, the first goes to y 140 and, if its ActualHeight is
        /// 200, the next goes to 240.
        /// </summary>
        public void ArrangeGatheredWindows(bool _Animate)
        {
            if (Left < SystemParameters.PrimaryScreenWidth * 0.5)
            {
                double x = this.Left;
                double y = this.Top + ActualHeight;


                foreach (Window w in ManagedWindows.OfType<Window>())
                {
                    if (w.IsVisible && CWindowManager.GetIsGathered(w))
                    {
                        if (_Animate)
                        {
                            w.BeginAnimation(Window.LeftProperty, new DoubleAnimation(x, ScaleDuration));
                            w.BeginAnimation(Window.TopProperty, new DoubleAnimation(y, ScaleDuration));
                        }
                        else
                        {
                            // Passing null removes any running or held animation, which would
                            // otherwise override the plain Left and Top assignments below.
                            w.BeginAnimation(Window.LeftProperty, null);
                            w.BeginAnimation(Window.TopProperty, null);
                            w.Left = x;
                            w.Top = y;
                        }
                        y += w.ActualHeight * 0.5;
                    }
                }
            }
            else
            {

                // The right edge of this window is the anchor: with Left 1500 and ActualWidth 300,
                // x is 1800, and a window 400 wide is placed at Left 1600, half its width to the
                // left of that edge.
                double x = this.Left + ActualWidth;
                double y = this.Top + ActualHeight;

                foreach (Window w in ManagedWindows.OfType<Window>())
                {
                    if (w.IsVisible && CWindowManager.GetIsGathered(w))
                    {
                        if (_Animate)
                        {
                            w.BeginAnimation(Window.LeftProperty, new DoubleAnimation(x - w.ActualWidth * 0.5, ScaleDuration));
                            w.BeginAnimation(Window.TopProperty, new DoubleAnimation(y, ScaleDuration));
                        }
                        else
                        {
                            w.BeginAnimation(Window.LeftProperty, null);
                            w.BeginAnimation(Window.TopProperty, null);
                            w.Left = x - w.ActualWidth * 0.5;
                            w.Top = y;
                        }

                        y += w.ActualHeight * 0.5;
                    }
                }
            }
        }
        /// <summary>
        /// A window already in the list is ignored, so its handlers are not subscribed twice.
        /// </summary>
        public void AddWindow(Window _w)
        {
            if (ManagedWindows.Contains(_w))
            {
                return;
            }

            _w.Closed += new EventHandler(_w_Closed);
            _w.IsVisibleChanged += new DependencyPropertyChangedEventHandler(_w_IsVisibleChanged);
            _w.PreviewMouseDown += new MouseButtonEventHandler(_w_PreviewMouseDown);

            if (_w is CDialog)
            {
                CDialog cd = _w as CDialog;
                // A dialog's own close button is redirected to gather it (see
                // d_OnCloseButtonPressed).
                cd.OnCloseButtonPressed += new CDialog.CloseButtonPressedHandler(d_OnCloseButtonPressed);
            }

            ManagedWindows.Add(_w);
        }

        /// <summary>
        /// A click on a gathered window is consumed so it does not reach the window's content; it
        /// expands that window and re-stacks the rest.
        /// </summary>
        void _w_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Window w = sender as Window;
            if (w == null) 
            {
                return;
            }
            if (CWindowManager.GetIsGathered(w) == false)
            {
                return;
            }
            e.Handled = true;
            ExpandWindow(w);
            ArrangeGatheredWindows(true);
        }

        /// <summary>
        /// Gathers the dialog and animates the stack, unless it is already gathered.
        /// </summary>
        void d_OnCloseButtonPressed(CDialog sender)
        {
            if (GetIsGathered(sender))
            {
                return;
            }
            GatherWindow(sender);
            ArrangeGatheredWindows(true);
        }


        void _w_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clears ownership if this window owns it, detaches the handlers attached in AddWindow and
        /// drops it from the managed list.
        /// </summary>
        void _w_Closed(object sender, EventArgs e)
        {
            Window w = sender as Window;
            if (w != null)
            {
                if (w.Owner == this)
                {
                    w.Owner = null;
                }

                w.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(_w_IsVisibleChanged);
                w.Closed -= new EventHandler(_w_Closed);

                if (w is CDialog)
                {
                    CDialog cd = w as CDialog;
                    cd.OnCloseButtonPressed -= new CDialog.CloseButtonPressedHandler(d_OnCloseButtonPressed);
                    cd.PreviewMouseDown -= new MouseButtonEventHandler(_w_PreviewMouseDown);
                }
            }

            ManagedWindows.Remove(sender);
        }

        public void AddForm(System.Windows.Forms.Form _w)
        {
            ManagedWindows.Add(_w);
        }

        bool mIsDragging;
        Point mPositionAtMouseDown;
        public System.Windows.Forms.Form OwnerForm;

        /// <summary>
        /// Uses the cursor position from Windows Forms as the top-left corner for CShow.
        /// </summary>
        public virtual void CShowAtMouse()
        {
            double CXmouse = System.Windows.Forms.Form.MousePosition.X;
            double CYmouse = System.Windows.Forms.Form.MousePosition.Y;

            CShow(CXmouse, CYmouse);
        }

        /// <summary>
        /// Resets the scale to 0.1 anchored at the top-left corner, then grows it to 1 and fades
        /// opacity from 0 to 1 over ScaleDuration before showing and activating the window.
        /// </summary>
        public virtual void CShow()
        {
            ScaleTransform.CenterX = 0;
            ScaleTransform.CenterY = 0;
            ScaleTransform.ScaleX = 0.1;

            ScaleTransform.ScaleY = 0.1;

            ScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0.1, 1, ScaleDuration));
            ScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, new DoubleAnimation(0.1, 1, ScaleDuration));
            BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, ScaleDuration));
            Show();
            Activate();
        }

        public virtual void CShow(double _x, double _y)
        {
            Left = _x;
            Top = _y;
            CShow();
        }

        public virtual void CShow(UIElement _e)
        {
            // Takes the element's top-right corner in screen pixels and converts it to
            // device-independent units, which Left and Top use, so the window opens beside the
            // element, level with its top.
            Point p = _e.PointToScreen(new Point(_e.RenderSize.Width, 0.0));
            p = PresentationSource.FromVisual(_e).CompositionTarget.TransformFromDevice.Transform(p);
            CShow(p.X, p.Y);
        }

        public virtual void CHide()
        {
            Hide();
        }

        public virtual void Dismiss()
        {
            CHide();
        }

        /// <summary>
        /// Starts a drag: captures the mouse so moves keep arriving outside the window, and stores
        /// the press point relative to the window.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            mIsDragging = true;
            mPositionAtMouseDown = e.GetPosition(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (mIsDragging)
            {
                Point pm = e.GetPosition(this);
                // Adds the cursor's offset from the press point; because the window moves by that
                // offset, the relative point returns to the press point, e.g. press at (10,5) and
                // move to (14,5) shifts Left by 4.
                Left += (pm.X - mPositionAtMouseDown.X);
                Top += (pm.Y - mPositionAtMouseDown.Y);
            }
        }

        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            mIsDragging = false;
        }

        /// <summary>
        /// Stores the form for the minimize, maximize and close buttons and also makes it the
        /// native owner window, so this window stays above the form and is hidden with it when it
        /// is minimized.
        /// </summary>
        public virtual void SetOwner(System.Windows.Forms.Form _form)
        {
            OwnerForm = _form;
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            windowInteropHelper.Owner = _form.Handle;
        }

        #region INotifyPropertyChanged Members

        private PropertyChangedEventHandler PropertyChangedEventHandler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free subscribe: combines the handler into a snapshot and writes it back with
            // CompareExchange, retrying if another thread changed the field in between.
            add
            {
                PropertyChangedEventHandler handler = this.PropertyChangedEventHandler; PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEventHandler, combined, assumed);
                } while (handler != assumed);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove.
                PropertyChangedEventHandler handler = this.PropertyChangedEventHandler; PropertyChangedEventHandler assumed;
                do
                {
                    assumed = handler;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Remove(assumed, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref this.PropertyChangedEventHandler, combined, assumed);
                } while (handler != assumed);
            }
        }
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChangedEventHandler != null)
            {
                PropertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        /// <summary>
        /// Shared 200 ms length used by every scale, opacity and position animation here.
        /// </summary>
        protected static Duration ScaleDuration = new Duration(new TimeSpan(0, 0, 0, 0, 200));
    }


}
