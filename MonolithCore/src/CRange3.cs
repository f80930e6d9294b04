/*
 * Holds serializable parameter intervals that report changes. CRange stores one interval and
 * raises "T0" or "T1" when an end is assigned. CRange3 creates three CRange objects in its
 * constructor, subscribes to each, and re-raises their changes as "U", "V" or "W". Its Set call
 * writes all six ends but raises a single "Range" change instead.
 */
using System.ComponentModel;
using CSerializer;

namespace MonolithLib
{
    /// <summary>
    /// A parameter interval from T0 to T1.
    /// </summary>
    public class CRange : VObjectNotifySerializeBase
    {
        [CFileSerializableAttr]
        protected double t0;
        [CFileSerializableAttr]
        protected double t1;

        public CRange(double _t0, double _t1)
        {
            t0 = _t0;
            t1 = _t1;
        }

        public double T0
        {
            get { return t0; }
            // Neither setter compares or orders the ends, so T0 above T1 is kept as given, and
            // each assignment notifies even when the value is equal.
            set { t0 = value; NotifyPropertyChanged("T0"); }
        }

        public double T1
        {
            get { return t1; }
            set { t1 = value; NotifyPropertyChanged("T1"); }
        }

        public void Set(double _t0, double _t1)
        {
            t0 = _t0;
            t1 = _t1;
            NotifyPropertyChanged("T0");
            NotifyPropertyChanged("T1");
        }
    }

    /// <summary>
    /// The u, v and w parameter intervals of a 3D domain. A change to any of them is passed on as a
    /// change of this range; Set passes on one change for the whole.
    /// </summary>
    public class CRange3 : VObjectNotifySerializeBase
    {
        [CFileSerializableAttr]
        protected CRange u;
        [CFileSerializableAttr]
        protected CRange v;
        [CFileSerializableAttr]
        protected CRange w;

        /// <summary>
        /// While true, range_PropertyChanged drops forwarded changes; without it Set would raise
        /// six per-axis notifications (T0 and T1 for each axis) ahead of "Range".
        /// </summary>
        bool setting = false;

        public CRange3(double _u0, double _u1, double _v0, double _v1, double _w0, double _w1)
        {
            u = new CRange(_u0, _u1);
            v = new CRange(_v0, _v1);
            w = new CRange(_w0, _w1);
            u.PropertyChanged += new PropertyChangedEventHandler(range_PropertyChanged);
            v.PropertyChanged += new PropertyChangedEventHandler(range_PropertyChanged);
            w.PropertyChanged += new PropertyChangedEventHandler(range_PropertyChanged);
        }

        /// <summary>
        /// [0, size] on each axis.
        /// </summary>
        public static CRange3 CreateCubicRange(double size)
        {
            return new CRange3(0.0, size, 0.0, size, 0.0, size);
        }

        /// <summary>
        /// [-halfSize, halfSize] on each axis.
        /// </summary>
        public static CRange3 CreateCubicCenteredRange(double halfSize)
        {
            return new CRange3(-halfSize, halfSize, -halfSize, halfSize, -halfSize, halfSize);
        }

        void range_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (setting) return;
            // Senders are told apart by reference, and any sender other than u or v is reported as
            // W.
            if (sender == u) NotifyPropertyChanged("U");
            else if (sender == v) NotifyPropertyChanged("V");
            else NotifyPropertyChanged("W");
        }

        public CRange U { get { return u; } }
        public CRange V { get { return v; } }
        public CRange W { get { return w; } }

        public void Set(double _u0, double _u1, double _v0, double _v1, double _w0, double _w1)
        {
            setting = true;
            u.Set(_u0, _u1);
            v.Set(_v0, _v1);
            w.Set(_w0, _w1);
            // The flag is cleared before "Range" is raised, so later edits of a single axis
            // forward again.
            setting = false;
            NotifyPropertyChanged("Range");
        }

        public void Set(CRange3 other)
        {
            // Copies the six values rather than the CRange objects, so this range keeps its own u,
            // v and w and its subscriptions to them.
            Set(other.U.T0, other.U.T1, other.V.T0, other.V.T1, other.W.T0, other.W.T1);
        }
    }
}
