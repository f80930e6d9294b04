/*
 * Stacks its children vertically, each at the full width, and acts as a drop target that opens a
 * gap where a dragged package would land. The gap is PreviewGap high and sits before the child at
 * PreviewAtIndex. Measure, arrange and GetIndexAt all count the gap the same way, so hit positions
 * match what is shown. StartPreviewDrop checks the package type, moves the gap under the pointer
 * and fades the background to BGColorDrop. StopPreviewDrop fades the background back and removes
 * the gap. SomethingDropped raises the bubbling PackageDropped event with the insertion index.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Input;
using System;

namespace WPFControlExtensions
{
	public class CTabList: AnimatedPanel, IDropTarget
	{
		public CTabList()
		{

		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// A negative index means no gap; any index from 0 up adds the gap height once.
			int atindex = PreviewAtIndex;

			double calculatedheight = 0;

			double maxw = 0;
			int i = 0;
			foreach (UIElement child in Children)
			{
				child.Measure(availableSize);
				maxw = Math.Max(maxw, child.DesiredSize.Width);

				calculatedheight += child.DesiredSize.Height;

				++i;
			}

			if (atindex >= 0)
			{
				calculatedheight += PreviewGap;
			}

			Size resizedsize = new Size(maxw, calculatedheight);

			return resizedsize;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			int atindex = PreviewAtIndex;

			double currx = 0, curry = 0;
			double maxw = 0;
			int i = 0;
			foreach (UIElement child in Children)
			{
				// An index equal to Children.Count matches no child, so the gap then lies below
				// the last item, within the height that MeasureOverride counted.
				if (i == atindex)
					curry += PreviewGap;

				Size sz = finalSize;
				double width = sz.Width;
				AnimatedArrange(child, new Rect(currx, curry, width, child.DesiredSize.Height));

				maxw = Math.Max(maxw, width);
				curry += child.DesiredSize.Height;

				++i;
			}

			if (atindex >= Children.Count - 1)
				curry += PreviewGap;

			return base.ArrangeOverride(finalSize);
		}

		/// <summary>
		/// Maps a local y position to an insertion index: the upper half of child i gives i and the
		/// lower half gives i + 1. Example with two 20-high children and no gap: y 5 gives 0, y 15
		/// gives 1, y 25 gives 1 and y 35 gives 2.
		/// </summary>
		public int GetIndexAt(double localy)
		{
			// A position above the list yields -1, which as PreviewAtIndex means no gap.
			if (localy < 0)
				return -1;

			int atindex = PreviewAtIndex;

			int retval = -1;
			double targety = 0;
			int i = 0;
			foreach (UIElement child in Children)
			{
				// The gap currently shown before the item at PreviewAtIndex is counted, so hit
				// positions match the displayed layout.
				if (i == atindex)
					targety += PreviewGap;

				if (targety + child.DesiredSize.Height * 0.5 > localy)
				{
					retval = i;
					break;
				}
				else if (targety + child.DesiredSize.Height > localy)
				{
					retval = i + 1;
					break;
				}

				targety += child.DesiredSize.Height;
				++i;
			}

			// Positions below every child leave retval at -1 and become Children.Count, meaning
			// append at the end.
			if (retval < 0 || retval > Children.Count) retval = Children.Count;

			return retval;
		}

		/// <summary>
		/// Uses the pointer position relative to this list and returns the same index it stores.
		/// </summary>
		public int SetPreviewUnderMouse(MouseEventArgs e)
		{
			int retval = GetIndexAt(e.GetPosition(this).Y);

			PreviewAtIndex = retval;

			return retval;
		}

		public int SetPreviewAt(double y)
		{
			int retval = GetIndexAt(y);

			PreviewAtIndex = retval;

			return retval;
		}

		public void EndPreview()
		{
			PreviewAtIndex = -1;
		}

		/// <summary>
		/// Defaults to -1; a change forces a new measure and arrange, which moves the children
		/// around the gap.
		/// </summary>
		public int PreviewAtIndex
		{
			get => (int)GetValue(PreviewAtIndexProperty);
			set => SetValue(PreviewAtIndexProperty, value);
		}


		private static void PreviewAtIndexChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs args)
		{
			CTabList tablist = (CTabList)controlInstance;
		}

		public double PreviewAt
		{
			get => (double)GetValue(PreviewAtProperty);
			set => SetValue(PreviewAtProperty, value);
		}

		/// <summary>
		/// Setting PreviewAt to a y position sets the gap index just as GetIndexAt maps it; the
		/// callback runs only when the value actually changes.
		/// </summary>
		private static void PreviewAtChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs args)
		{
			// try to cast into our class type
			//
			CTabList target = controlInstance as CTabList;
			if (target == null)
				return;

			target.PreviewAtIndex = target.GetIndexAt((double)args.NewValue);
		}

		public double PreviewGap
		{
			get => (double)GetValue(PreviewGapProperty);
			set => SetValue(PreviewGapProperty, value);
		}

		/// <summary>
		/// Fills the whole list with bgBrush beneath the children, so color animations on that one
		/// brush show as the list background.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			dc.DrawRectangle(bgBrush, null, new Rect(0, 0, ActualWidth, ActualHeight));

		}


		public Color BGColor
		{
			get => (Color)GetValue(BGColorProperty);
			set => SetValue(BGColorProperty, value);
		}

		private static void BGColorChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			CTabList ctablist = o as CTabList;
			if (ctablist == null)
				return;
			// Fades the brush to the new color over 100 ms instead of switching at once.
			ctablist.bgBrush.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation(ctablist.BGColor, new Duration(TimeSpan.FromMilliseconds(100.0))));

		}

		public Color BGColorDrop
		{
			get => (Color)GetValue(BGColorDropProperty);
			set => SetValue(BGColorDropProperty, value);
		}

		public IEnumerable<Type> AcceptedDropTypes
		{
			get => (IEnumerable<Type>)GetValue(AcceptedDropTypesProperty);
			set => SetValue(AcceptedDropTypesProperty, value);
		}

		/// <summary>
		/// Returns false without raising anything when the package or its content is missing, when
		/// no accepted types are set, or when the content matches none of them.
		/// </summary>
		public bool SomethingDropped(DropPackage _p)
		{
			if (_p == null || _p.Content == null || AcceptedDropTypes == null || !CDragManager.IsObjectOfType(_p.Content, AcceptedDropTypes))
				return false;

			// The package carries a screen position in pixels, which is converted to list
			// coordinates before the index lookup.
			double localy = PointFromScreen(_p.ScreenCoordinatesPixels).Y;
			int atindex = GetIndexAt(localy);

			// The index sent with the event is -1 when the drop point lies above the list.
			RaiseEvent(new PackageDroppedToListEventArgs(PackageDroppedEvent, this, _p, atindex));

			return true;
		}

		public bool StartPreviewDrop(DropPackage _p)
		{
			if (_p == null || _p.Content == null || AcceptedDropTypes == null || !CDragManager.IsObjectOfType(_p.Content, AcceptedDropTypes))
				return false;

			double localy = PointFromScreen(_p.ScreenCoordinatesPixels).Y;

			SetPreviewAt(localy);

			bgBrush.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation(BGColorDrop, new Duration(TimeSpan.FromMilliseconds(100.0))));

			return true;
		}

		public void StopPreviewDrop(DropPackage _p)
		{
			// Runs whether or not StartPreviewDrop accepted the package, restoring BGColor and
			// removing the gap.
			bgBrush.BeginAnimation(SolidColorBrush.ColorProperty, new ColorAnimation(BGColor, new Duration(TimeSpan.FromMilliseconds(100.0))));
			EndPreview();
		}


		public event RoutedEventHandler PackageDropped
		{
			add => AddHandler(PackageDroppedEvent, value);
			remove => RemoveHandler(PackageDroppedEvent, value);
		}

		public static readonly DependencyProperty PreviewAtIndexProperty = DependencyProperty.Register("PreviewAtIndex", typeof(int), typeof(CTabList),
			new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(PreviewAtIndexChangedCallback)));

		public static readonly DependencyProperty PreviewAtProperty = DependencyProperty.Register("PreviewAt", typeof(double), typeof(CTabList),
			new FrameworkPropertyMetadata(-1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(PreviewAtChangedCallback)));

		/// <summary>
		/// Default gap of 20 units; AffectsMeasure makes a new gap size re-run the layout.
		/// </summary>
		public static readonly DependencyProperty PreviewGapProperty = DependencyProperty.Register("PreviewGap", typeof(double), typeof(CTabList), new FrameworkPropertyMetadata(20.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

		/// <summary>
		/// The default is black with alpha 1 out of 255, so it is nearly invisible.
		/// </summary>
		public static readonly DependencyProperty BGColorProperty = DependencyProperty.Register("BGColor", typeof(Color), typeof(CTabList),
			new FrameworkPropertyMetadata(Color.FromArgb(1, 0, 0, 0), FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(BGColorChangedCallback)));

		public static readonly DependencyProperty BGColorDropProperty = DependencyProperty.Register("BGColorDrop", typeof(Color), typeof(CTabList), new FrameworkPropertyMetadata(Color.FromArgb(255, 255, 255, 255), FrameworkPropertyMetadataOptions.AffectsRender));
		/// <summary>
		/// A null default leaves every drop rejected until a set of types is assigned.
		/// </summary>
		public static readonly DependencyProperty AcceptedDropTypesProperty = DependencyProperty.Register("AcceptedDropTypes", typeof(IEnumerable<Type>), typeof(CTabList), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// Bubbles, so a container can handle drops from any list inside it; the event data is
		/// PackageDroppedToListEventArgs.
		/// </summary>
		public static readonly RoutedEvent PackageDroppedEvent = EventManager.RegisterRoutedEvent("PackageDropped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CTabList));

		/// <summary>
		/// Only the color callback and the drop preview methods animate this brush. Until BGColor
		/// changes or a preview ends, it keeps its own initial color rather than BGColor's default.
		/// </summary>
		private SolidColorBrush bgBrush = new SolidColorBrush();
	}

	/// <summary>
	/// Extends the drop event data with the insertion index computed by GetIndexAt.
	/// </summary>
	public class PackageDroppedToListEventArgs: PackageDroppedEventArgs
	{
		internal PackageDroppedToListEventArgs(RoutedEvent e, object source, DropPackage _droppedPackage, int _index): base(e, source, _droppedPackage)
		{
			index = _index;
		}

		public int Index
		{
			get
			{
				return index;
			}
		}

		private int index;
	}
}
