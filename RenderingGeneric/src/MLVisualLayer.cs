/*
 * A framework element whose only visual child is one DrawingVisual, handing out a single drawing
 * context at a time for it. Callers pair BeginRendering with EndRendering, and the drawn content
 * is committed when the context is closed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RenderingGeneric
{
    public class MLVisualLayer : FrameworkElement
    {
        private DrawingVisual dvisual;

        private DrawingContext dcontext;

        private VisualCollection visuals;

        public MLVisualLayer()
        {
            visuals = new VisualCollection(this);
            dvisual = new DrawingVisual();
            visuals.Add(dvisual);
        }

        public DrawingVisual DVisual {
            get { return dvisual; }
        }

        public DrawingContext DContext {
            get { return dcontext; }
        }

        public DrawingContext BeginRendering()
        {
            // Repeated calls return the context that is already open rather than opening a second
            // one.
            if (dcontext != null) {
                return dcontext;
            }
            dcontext = dvisual.RenderOpen();
            return dcontext;
        }

        public void EndRendering()
        {
            if(dcontext == null) {
                return;
            }
            dcontext.Close();
            dcontext = null;
        }

        /// <summary>
        /// The index goes straight to the collection, which holds only the one visual.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }
    }

}
