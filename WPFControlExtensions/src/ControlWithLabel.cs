/*
 * Draws a text label above a bordered area. The constructor reserves a 14-unit top margin, and
 * OnRender writes LabelText 12 units above the border's top edge, inside that margin. The label
 * uses the control's own font family, size and brush properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

namespace WPFControlExtensions
{
	public class ControlWithLabel: Border
	{
		public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(ControlWithLabel),
																								   new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender)																																 );
		/// <summary>
		/// Only AffectsRender is set, so a new size redraws the label without re-measuring; the
		/// label does not count toward the control's size.
		/// </summary>
		public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(ControlWithLabel),
			new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsRender));
		public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(ControlWithLabel), 
			new FrameworkPropertyMetadata(new FontFamily("Segoe UI"), FrameworkPropertyMetadataOptions.AffectsRender));

		/// <summary>
		/// The default brush is black at alpha 180 of 255, giving a partly transparent label.
		/// </summary>
		public static readonly DependencyProperty LabelBrushProperty = DependencyProperty.Register("LabelBrush", typeof(Brush), typeof(ControlWithLabel),
			new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(180,0,0,0)), FrameworkPropertyMetadataOptions.AffectsRender));

		public ControlWithLabel()
		{
			// The label is drawn at a negative y and needs this margin to stay clear of what lies
			// above; assigning another Margin removes that space.
			Margin = new Thickness(0, 14, 0, 0);
		}

		protected override void OnRender(DrawingContext dc)
		{
			base.OnRender(dc);
			// Drawn on top of the border's own rendering, in normal style, weight and stretch,
			// using the current culture; an empty LabelText draws nothing visible.
			FormattedText ft = new FormattedText(LabelText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
				new Typeface(FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), FontSize, LabelBrush);

			dc.DrawText(ft, new Point(0, -12));
		}

		public string LabelText
		{
			get => (string)GetValue(LabelTextProperty);

			set => SetValue(LabelTextProperty, value);
		}

		public double FontSize
		{
			get => (double)GetValue(FontSizeProperty);
			set => SetValue(FontSizeProperty, value);
		}

		public FontFamily FontFamily
		{
			get => (FontFamily)GetValue(FontFamilyProperty);
			set => SetValue(FontFamilyProperty, value);
		}


		public Brush LabelBrush
		{
			get => (Brush)GetValue(LabelBrushProperty);
			set => SetValue(LabelBrushProperty, value);
		}


	}
}
