/*
 * Exposes a scale and a translation, applied in that order as this control's RenderTransform, so
 * callers can zoom and pan the content. The translation is not scaled. ClipToBounds is off so
 * enlarged content can draw past the control's edges.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace WPFControlExtensions
{
    public class ContentViewerWrapper : ContentControl
    {
        public ContentViewerWrapper()
        {
            ClipToBounds = false;
            TransformGroup tG = new TransformGroup();
            scale = new ScaleTransform();
            translation = new TranslateTransform();
            tG.Children.Add(scale);
            tG.Children.Add(translation);
            base.RenderTransform = tG;
        }
        private ScaleTransform scale;

        public ScaleTransform Scale
        {
            get { return scale; }
        }

        private TranslateTransform translation;

        public TranslateTransform Translation
        {
            get { return translation; }
        }

    }
}
