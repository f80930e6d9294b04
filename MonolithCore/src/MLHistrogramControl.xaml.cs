/*
 * Draws the histogram of an MLFilterHistogram taken from DataContext as black bars and lets two
 * thumbs on ThumbCanvas set the filter's NewMin and NewMax. The DataContextChanged, Loaded and
 * Unloaded handlers keep a PropertyChanged handler on the histogram only while the control is
 * loaded and attached to a filter. Each histogram change queues UpdateThumbs, which maps Min and
 * Max to canvas x through ValuetoX. Dragging a thumb maps the mouse x back to a value with
 * XtoValue and writes it to the filter. DarkX and LightX raise change notifications for themselves
 * and for the span properties derived from them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.ComponentModel;

namespace MonolithCore
{
	/// <summary>
	/// Interaction logic for MLHistrogramControl.xaml
	/// </summary>
	public partial class MLHistrogramControl : UserControl, INotifyPropertyChanged
	{

		#region members

		/// <summary>
		/// Null whenever DataContext is not an MLFilterHistogram; the properties then fall back to
		/// 0 and 1, setters do nothing, and drags and OnRender return early.
		/// </summary>
		protected MLFilterHistogram hfilter;

        #endregion


        #region constructor

        public MLHistrogramControl()
		{
			this.InitializeComponent();

            // These three events manage the histogram subscription together: DataContextChanged
            // swaps filters, and Loaded and Unloaded attach and detach, so an unloaded control
            // keeps no handler on the histogram.
            DataContextChanged += MLHistrogramControl_DataContextChanged;
			Unloaded += MLHistrogramControl_Unloaded;
			Loaded += MLHistrogramControl_Loaded;
        }

		private void MLHistrogramControl_Loaded(object sender, RoutedEventArgs e)
		{
            // A filter set before loading was not subscribed then, because IsLoaded was false, so
            // it is subscribed here.
            if (hfilter != null)
				hfilter.Histogram.PropertyChanged += Histogram_PropertyChanged;
            UpdateThumbs();
        }

		private void MLHistrogramControl_Unloaded(object sender, RoutedEventArgs e)
		{
            if (hfilter != null)
                hfilter.Histogram.PropertyChanged -= Histogram_PropertyChanged;
        }

        private void MLHistrogramControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The same filter instance arriving again returns early, so the handler is not
            // attached twice.
            if (hfilter == e.NewValue)
                return;

            // Detach from the previous filter before replacing it, so its histogram stops driving
            // this control.
            if (hfilter != null)
                hfilter.Histogram.PropertyChanged -= Histogram_PropertyChanged;

            hfilter = DataContext as MLFilterHistogram;
            if (hfilter == null)
                return;

            // Subscribe only while loaded; otherwise Loaded does it, so each load adds exactly one
            // handler.
            if (IsLoaded)
                hfilter.Histogram.PropertyChanged += Histogram_PropertyChanged;

            UpdateThumbs();
        }

        private void Histogram_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			UpdateThumbs();
        }

        #endregion


        #region manage values

        /// <summary>
        /// The histogram's full value range, which the x mapping spans; 0 to 1 when there is no
        /// filter.
        /// </summary>
        public double HMin
        {
            get
            {
                if (hfilter == null)
                    return 0.0;
                return hfilter.Histogram.HMin;
            }
        }
        public double HMax
        {
            get
            {
                if (hfilter == null)
                    return 1.0;
                return hfilter.Histogram.HMax;
            }
        }

        /// <summary>
        /// Min and Max are the filter's chosen bounds, NewMin and NewMax, not the histogram's
        /// range.
        /// </summary>
        public double Min
        {
            get
            {
                if (hfilter == null)
                    return 0.0;
                return hfilter.NewMin;
            }
            set
            {
                if (hfilter == null)
                    return;
                hfilter.NewMin = value;
            }
        }
        public double Max
        {
            get
            {
                if (hfilter == null)
                    return 1.0;
                return hfilter.NewMax;
            }
            set
            {
                if (hfilter == null)
                    return;
                hfilter.NewMax = value;
            }
        }

        /// <summary>
        /// DarkX is the dark thumb's right edge, so the thumb sits to the left of the mapped x. The
        /// setter subtracts the width: with width 10, setting 100 puts Canvas.Left at 90.
        /// </summary>
        public double DarkX
        {
            get
            {
				if (darkThumb == null) return 0.0;

				//add thumb's width, assume in canvas
				return Canvas.GetLeft(darkThumb) + darkThumb.ActualWidth;
            }
            set
            {
                // Skips values that ValuetoX yields when HMax equals HMin, which are NaN or
                // infinite.
                if (double.IsNaN(value) || double.IsInfinity(value)) return;
                Canvas.SetLeft(darkThumb, value - darkThumb.ActualWidth);


                // DarkLeft and DarkLightSpan are derived from DarkX, so they are announced as
                // changed too.
                NotifyPropertyChanged("DarkX");
                NotifyPropertyChanged("DarkLeft");
                NotifyPropertyChanged("DarkLightSpan");
			}
        }
        public double DarkLeft
        {
            get
            {
                return DarkX;
            }
        }
        public double DarkLightSpan
        {
            get
            {
				// Width between the dark thumb's right edge and the light thumb's left edge.
				return LightX - DarkX;
            }
        }

        public double LightRight
        {
            get
            {
				if (ThumbCanvas == null) return 0.0;
				// Distance from the light thumb's left edge to the canvas's right edge.
				return ThumbCanvas.ActualWidth - LightX;
            }
        }

        public double LightX
        {
            get
            {
                // LightX is the light thumb's left edge, so it sits right of the mapped x,
                // mirroring the dark thumb.
                if (lightThumb == null) return 0.0;
                return Canvas.GetLeft(lightThumb);
			}
            set
            {
                if (double.IsNaN(value) || double.IsInfinity(value)) return;
                Canvas.SetLeft(lightThumb, value);

                NotifyPropertyChanged("LightX");
                NotifyPropertyChanged("LightRight");
                NotifyPropertyChanged("DarkLightSpan");
			}
        }

        public double XtoValue(double x)
        {
            // Linear map from canvas x to value. Example: width 200, HMin 0, HMax 1000, x 50 gives
            // 250.
            return (x/ThumbCanvas.ActualWidth)*(HMax-HMin) + HMin;
        }

		public double ValuetoX(double v)
		{
			// Inverse of XtoValue: with the same range, 250 maps back to x 50.
			return (v - HMin) / (HMax - HMin) * ThumbCanvas.ActualWidth;
		}

		public double SpanXtoValue(double x)
        {
            // Converts a width rather than a position, so HMin is not added: 50 gives 250 for the
            // same range.
            return (x / ThumbCanvas.ActualWidth) * (HMax - HMin);
        }

		public void UpdateThumbs()
		{
			// Queued with BeginInvoke on the application's dispatcher, so the work runs later on
			// that thread rather than inside the caller. It then places both thumbs from the
			// filter's current Min and Max and requests a redraw.
			Application.Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				DarkX = ValuetoX(Min);
				LightX = ValuetoX(Max);
				InvalidateVisual();
			}));
		}

		#endregion

		#region rendering

		protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

			if (hfilter == null) return;
            // Bars use the height above the thumb canvas and stand on the canvas's top edge as
            // baseline.
            double controlheight = ActualHeight - ThumbCanvas.ActualHeight;

			double max = hfilter.Histogram.HMax;
			double min = hfilter.Histogram.HMin;
			int n = hfilter.Histogram.Values.Count;

			// Each of the n bins gets an equal share of the canvas width.
			double histogramwidth = ThumbCanvas.ActualWidth / n;

			for(int i=0;i<n;i++)
            {
				// Values are scaled by 50 and capped at the available height: with controlheight
				// 100, a value 0.01 gives 50 and 0.03 gives 150, cut to 100.
				double height = 50 * controlheight  * hfilter.Histogram.Values[i];
                if (height > controlheight)
                    height = controlheight;
				// Shifted by the canvas's left margin to line up with the thumbs. The left edge
				// moves half a unit left while the right edge stays at (i+1) widths, so each bar
				// overlaps its left neighbour.
				drawingContext.DrawRectangle(Brushes.Black, null, new Rect(ThumbCanvas.Margin.Left + i * histogramwidth-0.5, controlheight - height, histogramwidth + 0.5  , height));
			}

		}

		#endregion


		#region events


		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
			{
				// Raised for DarkX, LightX and the span properties derived from them.
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #endregion



       
        private void darkThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
        }


        private void darkThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (hfilter == null) return;

			// Uses the mouse position on the canvas, not the drag delta, plus half the thumb
			// width. Only Min is written here; the thumb is placed by UpdateThumbs.
			Min = XtoValue( Mouse.GetPosition(ThumbCanvas).X + darkThumb.ActualWidth*0.5);
            InvalidateVisual();
        }

        private void darkThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {

        }

        private void lightThumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {

        }

        private void lightThumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (hfilter == null) return;

			// Mirrors the dark thumb but subtracts half the width, because the light thumb's left
			// edge marks its value.
			Max = XtoValue(Mouse.GetPosition(ThumbCanvas).X - lightThumb.ActualWidth * 0.5);
			InvalidateVisual();
		}

        private void lightThumb_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {

        }
    }
}
