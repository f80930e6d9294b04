/*
 * Declares the range slider's bindable numbers: a lower and an upper value, the Minimum and
 * Maximum bounds, and a gap setting. Each change callback pushes the other values back toward the
 * order Minimum ≤ Value0 ≤ Value1 ≤ Maximum. It does this by assigning through the public setters,
 * so one change can set off further callbacks. The value callbacks also raise bubbling routed
 * events that carry the old value and the clamped new value. Changing any of the four main
 * properties invalidates measure and render, which reruns the thumb layout in MeasureOverride.
 */
using System;
using System.Windows;

namespace WPFControlExtensions
{
    public partial class RangeSlider
    {
        #region Value 0

        /// <summary>
        /// Dependency property for value 0
        /// </summary>
        public static readonly DependencyProperty Value0Property =
            DependencyProperty.Register(
                "Value0",
                typeof(Double),
                typeof(RangeSlider),
                new FrameworkPropertyMetadata(
                    0.5,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(Value0ChangedCallback)));

        /// <summary>
        /// CLR wrapper that adds and removes handlers on the routed event below, so handlers
        /// attached here receive what OnValue0Changed raises.
        /// </summary>
        public event RoutedEventHandler Value0Changed
        {
            add { AddHandler(Value0ChangedEvent, value); }
            remove { RemoveHandler(Value0ChangedEvent, value); }
        }
        /// <summary>
        /// Bubble routing carries the event from this control up through its ancestors, so a parent
        /// element can listen for changes from sliders inside it.
        /// </summary>
        public static readonly RoutedEvent Value0ChangedEvent =
            EventManager.RegisterRoutedEvent("Value0Changed", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Double>), typeof(RangeSlider));

        /// <summary>
        /// Called from the change callback only after clamping, so newValue is the value the
        /// property keeps; a subclass can override this to react without subscribing.
        /// </summary>
        protected virtual void OnValue0Changed(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            args.RoutedEvent = RangeSlider.Value0ChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Property getter / setter forwards to dependency property
        /// </summary>
        public double Value0
        {
            get { return (double)GetValue(Value0Property); }
            set { SetValue(Value0Property, value); }
        }

        /// <summary>
        /// Property changed callback forwards to instance implementation
        /// </summary>
        /// <param name="controlInstance"></param>
        /// <param name="e"></param>
        private static void Value0ChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider control = controlInstance as RangeSlider;
            if (control == null)
            {
                return;
            }
            // v holds the value left after clamping; the property itself is corrected by assigning
            // Value0 again, which re-enters this callback with the clamped value.
            var v = (double)e.NewValue;
            // Both bounds are tested against the requested value, and the Value1 test runs second,
            // so it decides when both apply. Example: with Minimum 0 and Value1 0.8, a request for
            // -0.2 leaves 0 and a request for 0.9 leaves 0.8.
            if ((double)e.NewValue < control.Minimum)
            {
                control.Value0 = control.Minimum;
                v = control.Minimum;
            }
            if ((double)e.NewValue > control.Value1)
            {
                control.Value0 = control.Value1;
                v = control.Value1;
            }
            // Comparing the clamped value with the old one means this call raises nothing when
            // clamping lands back on the previous value, e.g. Value0 already at 0.8 = Value1 and a
            // request for 0.9.
            if (v != (double)e.OldValue)
            {
                control.OnValue0Changed((double)e.OldValue, v);
            }
        }

        #endregion Value 0

        #region Value 1
        /// <summary>
        /// Dependency property for value 1
        /// </summary>
        public static readonly DependencyProperty Value1Property =
            DependencyProperty.Register(
                "Value1",
                typeof(Double),
                typeof(RangeSlider),
                new FrameworkPropertyMetadata(
                    0.8,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(Value1ChangedCallback)));

        public event RoutedEventHandler Value1Changed
        {
            add { AddHandler(Value1ChangedEvent, value); }
            remove { RemoveHandler(Value1ChangedEvent, value); }
        }
        public static readonly RoutedEvent Value1ChangedEvent =
            EventManager.RegisterRoutedEvent("Value1Changed", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Double>), typeof(RangeSlider));

        protected virtual void OnValue1Changed(double oldValue, double newValue)
        {
            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);
            args.RoutedEvent = RangeSlider.Value1ChangedEvent;
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Property getter / setter forwards to dependency property
        /// </summary>
        public double Value1
        {
            get { return (double)GetValue(Value1Property); }
            set { SetValue(Value1Property, value); }
        }

        /// <summary>
        /// Property changed callback forwards to instance implementation
        /// </summary>
        /// <param name="controlInstance"></param>
        /// <param name="e"></param>
        private static void Value1ChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider control = controlInstance as RangeSlider;
            if (control == null)
            {
                return;
            }
            var v = (double)e.NewValue;
            // Mirrors Value0: the value is capped at Maximum, then kept at or above Value0, and
            // the second test wins. Example: with Value0 0.5 and Maximum 1, a request for 1.3
            // leaves 1 and a request for 0.2 leaves 0.5.
            if ((double)e.NewValue > control.Maximum)
            {
                control.Value1 = control.Maximum;
                v = control.Maximum;
            }
            if ((double)e.NewValue < control.Value0)
            {
                control.Value1 = control.Value0;
                v = control.Value0;
            }

            if (v != (double)e.OldValue)
            {
                control.OnValue1Changed((double)e.OldValue, v);
            }
        }
        #endregion Value 1

        #region Minimum
        /// <summary>
        /// Lower bound of the range, default 0; its change callback pushes Maximum and both values
        /// up so they stay consistent with it.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register
            (
                "Minimum",
                typeof(Double),
                typeof(RangeSlider),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(MinimumChangedCallback)
                )
            );

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void MinimumChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider control = controlInstance as RangeSlider;
            if (control == null)
            {
                return;
            }
            // Raising Maximum first keeps at least MinimumGap between the bounds; the assignment
            // runs MaximumChangedCallback in turn.
            if (control.Maximum < control.Minimum + control.MinimumGap)
            {
                control.Maximum = control.Minimum + control.MinimumGap;
            }
            // Value1 is raised before Value0 because Value0's callback caps it at Value1. Raising
            // Value0 first, while Value1 still lay below the new Minimum, would pull Value0 back
            // under it. Example: Minimum becomes 5 with values 0.5 and 0.8, so Value1 goes to 5
            // and then Value0 goes to 5.
            if (control.Value1 < control.Minimum)
            {
                control.Value1 = control.Minimum;
            }
            if (control.Value0 < control.Minimum)
            {
                control.Value0 = control.Minimum;
            }
        }
        #endregion Minimum

        #region Maximum
        /// <summary>
        /// Upper bound of the range, default 1; its change callback pulls Minimum and both values
        /// down to fit under it.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register
            (
                "Maximum",
                typeof(Double),
                typeof(RangeSlider),
                new FrameworkPropertyMetadata(
                    1.0,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(MaximumChangedCallback)
                )
            );

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void MaximumChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider control = controlInstance as RangeSlider;
            if (control == null)
            {
                return;
            }
            // Mirrors the Minimum rule: Minimum is lowered so the bounds stay MinimumGap apart.
            if (control.Minimum > control.Maximum - control.MinimumGap)
            {
                control.Minimum = control.Maximum - control.MinimumGap;
            }
            // Value0 is lowered before Value1 because Value1's callback keeps it at or above
            // Value0. Lowering Value1 first, while Value0 still exceeded the new Maximum, would
            // push Value1 back above it.
            if (control.Value0 > control.Maximum)
            {
                control.Value0 = control.Maximum;
            }
            if (control.Value1 > control.Maximum)
            {
                control.Value1 = control.Maximum;
            }
        }
        #endregion Maximum

        #region MinimumGap
        /// <summary>
        /// The minimum gap between Minimum and Maximum
        /// </summary>
        public static readonly DependencyProperty MinimumGapProperty =
            DependencyProperty.Register
            (
                "MinimumGap",
                typeof(Double),
                typeof(RangeSlider),
                new FrameworkPropertyMetadata(
                    0.001,
                    FrameworkPropertyMetadataOptions.None,
                    new PropertyChangedCallback(MinimumGapChangedCallback),
                    new CoerceValueCallback(MinimumGapCoerceCallback)
                )
            );

        /// <summary>
        /// Distance the Minimum and Maximum callbacks keep between the bounds. It is registered
        /// without layout flags, so changing it alone neither remeasures nor redraws.
        /// </summary>
        public double MinimumGap
        {
            get { return (double)GetValue(MinimumGapProperty); }
            set { SetValue(MinimumGapProperty, value); }
        }

        private static void MinimumGapChangedCallback(DependencyObject controlInstance, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider control = controlInstance as RangeSlider;
            if (control == null)
            {
                return;
            }
            control.CoerceValue(MaximumProperty);
        }

        private static object MinimumGapCoerceCallback(DependencyObject controlInstance, object value)
        {
            RangeSlider control = controlInstance as RangeSlider;
            if (control == null)
            {
                return value;
            }
            return value;
        }
        #endregion MinimumGap
    }
}
