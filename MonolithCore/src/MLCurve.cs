/*
 * Holds one curve as an ordered list of vertices, each a 3D point with a thickness value, along
 * with a material index and a visibility flag. Vertices come from AddVertex, from a Rhino curve
 * via FromRhinoCurve, or from DeSerialize, which replaces the whole list. SetThickness later
 * rewrites the thickness of every vertex. Serialize and DeSerialize use the same group layout, so
 * vertex order and values survive a round trip. Render sends the vertices out as one polyline,
 * using whatever color and state the caller has already set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Xml.Serialization;

using CSerializer;
using CGeometrica;

using RenderingGeneric;

using MonolithLib;

namespace MonolithCore
{
    public class MLCurve : INotifyPropertyChanged, ICFileSerializable, IRenderable
    {
        #region MData

        /// <summary>
        /// Vertex order is both the drawing order and the serialization order. The list is public,
        /// and changing it raises no notification.
        /// </summary>
        public List<MLCurveVertex> V = new List<MLCurveVertex>();

        int mMaterial = 0;
        /// <summary>
        /// Marked for the attribute-driven serializer. The setter raises PropertyChanged even when
        /// the value does not change.
        /// </summary>
        [CFileSerializableAttr]
        public int Material { get { return mMaterial; } set { mMaterial = value; NotifyPropertyChanged("Material"); } }

        bool mIsVisible = true;
        public bool IsVisible
        {
            get { return mIsVisible; }
            set { mIsVisible = value; NotifyPropertyChanged("IsVisible"); }
        }

        #endregion

        #region MEditing

        public void AddVertex(double x, double y, double z, double t)
        {
            V.Add(new MLCurveVertex(x, y, z, t));
        }

        #endregion

        #region MSerialization

        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
            // Writes one "v" subgroup per vertex under "V", storing the point as P and the
            // thickness as T. An empty curve writes an empty "V" group.
            var chunk = _parent.AddGroup("V");
            for (int i = 0; i < V.Count; ++i)
            {
                var gr = chunk.AddGroup("v");
                gr.AddToken("P", V[i].P);
                gr.AddToken("T", V[i].T);
            }
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
            // Clears first, so a missing "V" group leaves the curve empty instead of keeping old
            // vertices. Every child group is read in order, whatever its name.
            V.Clear();
            var chunk = _parent.GetGroup("V");
            if (chunk != null)
            {
                foreach (var gr in chunk.Children.OfType<CRasterFileChunkGroup>())
                {
                    var P = gr.GetDataByName<CVector>("P");
                    var T = gr.GetDataByName<double>("T");
                    V.Add(new MLCurveVertex(P.x, P.y, P.z, T));
                }
            }
        }
        #endregion

        #region MIO

        public void Clear()
        {
            V.Clear();
        }

        public void FromRhinoCurve(Rhino.Geometry.Curve c, double thickness, double chordtolerance = 0.001, double minlength = 0.01)
        {
            Rhino.Geometry.Polyline pl = null;
            // Polylines keep their exact corner points. Any other curve is sampled at 100 points
            // spaced evenly over the normalized domain, with both ends included: i = 0 gives 0 and
            // i = 99 gives 99/99 = 1. ParameterAt then maps each value to a real curve parameter.
            // Either way the points are appended to any vertices already present.
            if (c.TryGetPolyline(out pl))
            {
                for (int i = 0; i < pl.Count; i++)
                {
                    AddVertex(pl[i].X, pl[i].Y, pl[i].Z, thickness);
                }
            }
            else
            {
                var divs = 100;
                for (int i = 0; i < divs; i++)
                {
                    var relparam = (double)i * (1.0 / (double)(divs - 1));
                    var rparam = c.Domain.ParameterAt(relparam);
                    var pt = c.PointAt(rparam);
                    AddVertex(pt.X, pt.Y, pt.Z, thickness);
                }
            }
        }


        public void SetThickness(double t)
        {
            for (int i = 0; i < V.Count; i++)
            {
                // Rebuilds each vertex with its existing position and the new thickness.
                V[i] = new MLCurveVertex(V[i].P.x, V[i].P.y, V[i].P.z, t);
            }
        }
        #endregion

        #region MRendering
        

        public void Render(RenderingContext rc)
        {
            // Every vertex goes into a single polyline, so a curve with fewer than two vertices
            // draws no visible segment.
            rc.Draw.BeginPolyline();

            for (int i = 0; i < V.Count; ++i)
            {
                rc.Draw.Vertex(V[i].P);
            }

            rc.Draw.End();
        }

        #endregion

        #region MNotifications

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }

}
