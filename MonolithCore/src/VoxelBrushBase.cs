using System;
using System.ComponentModel;
using CGeometrica;
using RenderingGeneric;

namespace MonolithCore
{
    /// <summary>
    /// Round brush of the paint tools. GetValue gives the weight of a point for a dab at the
    /// centre: 1 up to Hardness * Radius, then a smooth step down to 0 at Radius, 0 beyond. The
    /// paint tools touch only voxels with a weight above 0.
    /// </summary>
    public class VoxelBrushBase : INotifyPropertyChanged
    {
        private double radius = 0.1;
        private double hardness = 0.5;

        public VoxelBrushBase()
        {
        }

        public double Radius
        {
            get { return radius; }
            set
            {
                radius = value;
                NotifyPropertyChanged("Radius");
                RenderingContext.SScheduleRedraw();
            }
        }

        /// <summary>
        /// Share of the radius painted at full weight, from 0 (soft) to 1 (hard edge).
        /// </summary>
        public double Hardness
        {
            get { return hardness; }
            set
            {
                hardness = value;
                NotifyPropertyChanged("Hardness");
            }
        }

        /// <summary>
        /// Example: radius 0.1 and hardness 0.5 give 1 at 0.05 from the centre, 0.5 at 0.075 and 0
        /// from 0.1 on.
        /// </summary>
        public virtual double GetValue(CVector _center, CVector p, CActiveToolPaint paintContext)
        {
            double d = p.DistanceTo(_center);
            if (d >= radius) return 0.0;

            double inner = radius * hardness;
            if (d <= inner) return 1.0;

            double t = (radius - d) / (radius - inner);
            return t * t * (3.0 - 2.0 * t);
        }

        public virtual void Render(RenderingContext rc, CVector _center, CActiveToolPaint paintContext)
        {
            rc.Draw.Color(rc.GizmoActiveColor);
            rc.Draw.WireSphere(_center, radius);
        }

        #region INOTIFYPROPERTYCHANGED

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
