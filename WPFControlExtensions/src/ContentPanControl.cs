/*
 * Lets the user pan and zoom a single element. Child is placed in a ContentViewerWrapper on a
 * Canvas, and the change callbacks push XOffset, YOffset and Zoom into the wrapper's Translation
 * and Scale. Dragging with the left button shifts the offsets by the pointer movement while the
 * mouse is captured. The wheel scales Zoom and then corrects the offsets so that the content point
 * under the pointer stays in place. Each callback catches any exception and writes its message to
 * the console.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;


namespace WPFControlExtensions
{
	public class ContentPanControl: ContentControl
	{
		// control properties
		public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(ContentPanControl),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ChildChangedCallback)));

		public static readonly DependencyProperty XOffsetProperty = DependencyProperty.Register("XOffset", typeof(double), typeof(ContentPanControl),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(XOffsetChangedCallback)));

		public static readonly DependencyProperty YOffsetProperty = DependencyProperty.Register("YOffset", typeof(double), typeof(ContentPanControl),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(YOffsetChangedCallback)));

		public static readonly DependencyProperty ZoomProperty = DependencyProperty.Register("Zoom", typeof(double), typeof(ContentPanControl),
			new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ZoomChangedCallback)));


		// constructor
		public ContentPanControl()
		{
			viewWrapper = new ContentViewerWrapper();

			Canvas c = new Canvas();
			// The canvas does not constrain the wrapper's size, and with clipping off the content
			// may draw past the canvas bounds.
			c.ClipToBounds = false;

			Content = c;

			c.Children.Add(viewWrapper);

			this.RequestBringIntoView += new RequestBringIntoViewEventHandler(ContentPanControl_RequestBringIntoView);
		}

		private void ContentPanControl_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Paints Background over the whole control; with a non-null brush this also lets empty
			// areas receive the mouse input used for panning.
			drawingContext.DrawRectangle(Background, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));
		}

		public ContentViewerWrapper ViewWrapper
		{
			get
			{
				return viewWrapper;
			}
		}

		private ContentViewerWrapper viewWrapper;
		/// <summary>
		/// The pointer position and offsets at the moment the left button went down. Dragging
		/// measures from these rather than adding up per-move deltas.
		/// </summary>
		private Point mdown=new Point();
		private Vector offdown=new Vector();

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			UIElement elt = viewWrapper.Content as UIElement;
			if (elt == null)
			{
				base.OnMouseWheel(e);
				return;
			}
			// The pointer in the content's own coordinates before zooming, which is the point that
			// should stay under the pointer.
			Point pt = e.GetPosition(elt);

			// A wheel delta of 120 multiplies the zoom by 1.12 and -120 by 0.88, clamped to the
			// range 0.01 to 10.
			double newZoom = Zoom * (1 + e.Delta * 0.001);
			if (newZoom < 0.01) newZoom = 0.01;
			if (newZoom > 10) newZoom = 10;

			// Setting Zoom runs ZoomChangedCallback at once, so the transform below already uses
			// the new scale.
			Zoom = newZoom;

			Point mousepos = e.GetPosition(this);
			// Where that same content point lands after scaling; the difference from the pointer
			// is added to the offsets to pull the point back under it.
			pt = elt.TransformToVisual(this).Transform(pt);
			Vector off = mousepos - pt;

			XOffset += off.X;
			YOffset += off.Y;

			e.Handled = true;
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				mdown = e.GetPosition(this);
				offdown = new Vector(XOffset, YOffset);
				// Capture keeps mouse moves and the button release coming to this control even
				// after the pointer leaves it.
				CaptureMouse();

				e.Handled = true;
			}
			else
				base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (IsMouseCaptured)
			{
				Point pt = e.GetPosition(this);
				// Example: pressed at (10, 10) with offsets (100, 50), moving to (30, 5) gives
				// offsets (120, 45).
				Vector off = offdown + pt - mdown;

				XOffset = off.X;
				YOffset = off.Y;

				e.Handled = true;
			}
			else
				base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			if (IsMouseCaptured)
			{
				// Releasing capture is what stops OnMouseMove from panning.
				ReleaseMouseCapture();

				e.Handled = true;
			}
			else
				base.OnMouseUp(e);
		}


		public UIElement Child
		{
			get => (UIElement)GetValue(ChildProperty);
			set => SetValue(ChildProperty, value);
		}

		private static void ChildChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs args)
		{
			// try to cast into our class type
			//
			ContentPanControl target = controlInstance as ContentPanControl;
			if (target == null)
				return;

			try
			{
				// Swaps only the wrapper's content; the canvas and the wrapper stay the same.
				target.ViewWrapper.Content = args.NewValue;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

		}

		public double XOffset
		{
			get => (double)GetValue(XOffsetProperty);
			set => SetValue(XOffsetProperty, value);
		}

		private static void XOffsetChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs args)
		{
			// try to cast into our class type
			//
			ContentPanControl target = controlInstance as ContentPanControl;
			if (target == null)
				return;

			try
			{
				target.ViewWrapper.Translation.X = (double)args.NewValue;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

		}

		public double YOffset
		{
			get => (double)GetValue(YOffsetProperty);
			set => SetValue(YOffsetProperty, value);
		}

		private static void YOffsetChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs args)
		{
			// try to cast into our class type
			//
			ContentPanControl target = controlInstance as ContentPanControl;
			if (target == null)
				return;

			try
			{
				target.ViewWrapper.Translation.Y = (double)args.NewValue;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

		}

		public double Zoom
		{
			get => (double)GetValue(ZoomProperty);
			set => SetValue(ZoomProperty, value);
		}

		private static void ZoomChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs args)
		{
			// try to cast into our class type
			//
			ContentPanControl target = controlInstance as ContentPanControl;
			if (target == null)
				return;

			try
			{
				// Both axes get the same factor, so zooming keeps the content's proportions.
				target.ViewWrapper.Scale.ScaleX = (double)args.NewValue;
				target.ViewWrapper.Scale.ScaleY = (double)args.NewValue;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

	}
}
