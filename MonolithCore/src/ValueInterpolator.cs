/*
 * Keeps an editable piecewise linear graph, evaluates it at any x, and saves and restores its
 * points. Every point added through AddPoint is hooked so that its own X or Y change is raised
 * again as one "ControlPoints" change of the graph, and listeners need watch only the graph.
 * Setting XMin or XMax moves all points proportionally before the new range is stored, while YMin
 * and YMax only store their value. Deserializing rebuilds the point list, unhooking the old points
 * first.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using CSerializer;
using MonolithLib;

namespace MonolithCore
{
    /// <summary>
    /// One editable point of a ValueInterpolator graph.
    /// </summary>
    public class ValueInterpolatorPoint : INotifyPropertyChanged
    {
        protected double x;
        protected double y;

        public ValueInterpolatorPoint(double _x, double _y)
        {
            x = _x;
            y = _y;
        }

        public double X
        {
            get { return x; }
            set { x = value; NotifyPropertyChanged("X"); }
        }

        public double Y
        {
            get { return y; }
            set { y = value; NotifyPropertyChanged("Y"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Piecewise linear graph y(x) through a fixed number of control points spread evenly over
    /// XMin..XMax. Outside the first and last point the end values hold. Any point change is
    /// passed on as a "ControlPoints" property change.
    /// </summary>
    public class ValueInterpolator : VObjectNotifySerializeBase
    {
        [CFileSerializableAttr]
        protected string name = "";
        [CFileSerializableAttr]
        protected double xMin = 0.0;
        [CFileSerializableAttr]
        protected double xMax = 1.0;
        [CFileSerializableAttr]
        protected double yMin = 0.0;
        [CFileSerializableAttr]
        protected double yMax = 1.0;

        protected ObservableCollection<ValueInterpolatorPoint> controlPoints = new ObservableCollection<ValueInterpolatorPoint>();

        public ValueInterpolator(int _count)
            : this("", _count, 0.0, 1.0, 0.0, 1.0)
        {
        }

        /// <summary>
        /// The points start on the straight line from (XMin, YMin) to (XMax, YMax).
        /// </summary>
        public ValueInterpolator(string _name, int _count, double _xMin, double _xMax, double _yMin, double _yMax)
        {
            name = _name;
            xMin = _xMin;
            xMax = _xMax;
            yMin = _yMin;
            yMax = _yMax;

            // s is the step between points as a fraction of the range: _count = 5 over 0..1 gives
            // x = 0, 0.25, 0.5, 0.75, 1. A count of 1 gives one point at (XMin, YMin), and a count
            // of 0 or less gives no points.
            double s = _count > 1 ? 1.0 / (_count - 1) : 0.0;
            for (int i = 0; i < _count; i++)
                AddPoint(new ValueInterpolatorPoint(xMin + (xMax - xMin) * i * s, yMin + (yMax - yMin) * i * s));
        }

        protected void AddPoint(ValueInterpolatorPoint p)
        {
            // The handler is attached before the point is listed, so any later edit of the point
            // reaches the graph's listeners.
            p.PropertyChanged += new PropertyChangedEventHandler(point_PropertyChanged);
            controlPoints.Add(p);
        }

        void point_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("ControlPoints");
        }

        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }

        public ObservableCollection<ValueInterpolatorPoint> ControlPoints
        {
            get { return controlPoints; }
        }

        /// <summary>
        /// Changing the x range moves the points with it, keeping their relative places.
        /// </summary>
        public double XMin
        {
            get { return xMin; }
            set { RescaleX(value, xMax); }
        }

        public double XMax
        {
            get { return xMax; }
            set { RescaleX(xMin, value); }
        }

        public double YMin
        {
            get { return yMin; }
            set { yMin = value; NotifyPropertyChanged("YMin"); }
        }

        public double YMax
        {
            get { return yMax; }
            set { yMax = value; NotifyPropertyChanged("YMax"); }
        }

        protected void RescaleX(double _xMin, double _xMax)
        {
            // The old span is read from the fields before they are overwritten at the end. Moving
            // 0..1 to 0..10 takes a point at 0.25 to 2.5. A zero old span puts every point at the
            // new XMin.
            double d = xMax - xMin;
            foreach (ValueInterpolatorPoint p in controlPoints)
            {
                double t = d != 0.0 ? (p.X - xMin) / d : 0.0;
                // Each assignment raises a "ControlPoints" change through the point's handler.
                p.X = _xMin + t * (_xMax - _xMin);
            }
            xMin = _xMin;
            xMax = _xMax;
            NotifyPropertyChanged("XMin");
            NotifyPropertyChanged("XMax");
        }

        public void SetConstantValue(double _y)
        {
            // Each point raises its own change, so n points give n "ControlPoints" notifications.
            foreach (ValueInterpolatorPoint p in controlPoints)
                p.Y = _y;
        }

        /// <summary>
        /// Linear between the two points around x; the points are taken in list order, which is
        /// increasing x.
        /// </summary>
        public double ValueAt(double _x)
        {
            int n = controlPoints.Count;
            // An empty graph evaluates to 0.
            if (n == 0) return 0.0;
            ValueInterpolatorPoint p0 = controlPoints[0];
            // Left of the first point the graph holds its Y.
            if (_x <= p0.X) return p0.Y;
            for (int i = 1; i < n; i++)
            {
                ValueInterpolatorPoint p1 = controlPoints[i];
                if (_x <= p1.X)
                {
                    double d = p1.X - p0.X;
                    // Two points at the same x give the right one's Y and avoid a division by
                    // zero.
                    if (d <= 0.0) return p1.Y;
                    // With points (0, 0) and (0.5, 1), x = 0.25 gives 0 + 1 * 0.25 / 0.5 = 0.5.
                    return p0.Y + (p1.Y - p0.Y) * (_x - p0.X) / d;
                }
                p0 = p1;
            }
            // Right of the last point the graph holds its Y.
            return p0.Y;
        }

        /// <summary>
        /// The points go as two arrays, "X" and "Y".
        /// </summary>
        public override void Serialize(CRasterFileChunkGroup _parent)
        {
            base.Serialize(_parent);
            double[] xs = new double[controlPoints.Count];
            double[] ys = new double[controlPoints.Count];
            for (int i = 0; i < controlPoints.Count; i++)
            {
                xs[i] = controlPoints[i].X;
                ys[i] = controlPoints[i].Y;
            }
            _parent.AddToken("X", xs);
            _parent.AddToken("Y", ys);
        }

        public override void DeSerialize(CRasterFileChunkGroup _parent)
        {
            base.DeSerialize(_parent);
            double[] xs = _parent.GetDataByName("X") as double[];
            double[] ys = _parent.GetDataByName("Y") as double[];
            // Missing arrays or arrays of unequal length leave the current points as they are.
            if (xs == null || ys == null || xs.Length != ys.Length) return;

            // Unhooking keeps the discarded points from raising changes of this graph.
            foreach (ValueInterpolatorPoint p in controlPoints)
                p.PropertyChanged -= new PropertyChangedEventHandler(point_PropertyChanged);
            controlPoints.Clear();
            for (int i = 0; i < xs.Length; i++)
                AddPoint(new ValueInterpolatorPoint(xs[i], ys[i]));
            // AddPoint raises no change itself, so one notification tells listeners the whole list
            // was replaced.
            NotifyPropertyChanged("ControlPoints");
        }
    }
}
