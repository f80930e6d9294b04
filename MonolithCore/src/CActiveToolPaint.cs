using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using CGeometrica;
using MonolithLib;
using RenderingGeneric;
using WPFControlExtensions;

namespace MonolithCore
{
    /// <summary>
    /// The active tool of a free paint layer: a left press on the model starts a stroke of the
    /// current paint tool with the current brush, every move while pressed adds a dab, the
    /// release ends it. Each stroke stores one undo step on the layer.
    /// </summary>
    public class CActiveToolPaint : CActiveTool
    {
        #region PAINT TOOLS

        /// <summary>
        /// One instance of every paint tool that is visible in the UI, found once by reflection.
        /// </summary>
        public static ObservableCollection<PaintToolDraw> PaintTools;

        static CActiveToolPaint()
        {
            PaintTools = new ObservableCollection<PaintToolDraw>();
            List<PaintToolDraw> tools = new List<PaintToolDraw>();
            InstanceHelpers.GetInstances<PaintToolDraw>(tools, null);
            foreach (PaintToolDraw t in tools)
            {
                if (t.IsVisibleInUI) PaintTools.Add(t);
            }
        }

        #endregion

        #region FIELDS

        private VoxelLayerBaked layer;
        private PaintToolDraw currentTool;
        private VoxelBrushBase currentBrush = new VoxelBrushBase();
        private ObservableCollection<ChannelValue> channelValues = new ObservableCollection<ChannelValue>();
        private CPlane tangentPlane = new CPlane(0, 0, 0, 0, 0, 1);
        private CVector paintPoint = new CVector();
        private bool isPainting = false;

        #endregion

        public CActiveToolPaint(VoxelLayerBaked _layer)
        {
            if (PaintTools.Count > 0) currentTool = PaintTools[0];
            else currentTool = new PaintToolDraw();
            Layer = _layer;
        }

        #region PROPERTIES

        /// <summary>
        /// The layer painted on; null stops painting.
        /// </summary>
        public VoxelLayerBaked Layer
        {
            get { return layer; }
            set
            {
                if (layer == value) return;
                EndStroke();
                layer = value;
                UpdateChannelValues();
                NotifyPropertyChanged("Layer");
            }
        }

        public PaintToolDraw CurrentTool
        {
            get { return currentTool; }
            set
            {
                if (value == null || currentTool == value) return;
                EndStroke();
                currentTool = value;
                NotifyPropertyChanged("CurrentTool");
                RenderingContext.SScheduleRedraw();
            }
        }

        public VoxelBrushBase CurrentBrush
        {
            get { return currentBrush; }
        }

        /// <summary>
        /// The value painted into each channel of the layer image, in channel order.
        /// </summary>
        public ObservableCollection<ChannelValue> ChannelValues
        {
            get { return channelValues; }
        }

        /// <summary>
        /// Plane through the paint point facing the camera.
        /// </summary>
        public CPlane TangentPlane
        {
            get { return tangentPlane; }
        }

        /// <summary>
        /// The point of the model under the mouse.
        /// </summary>
        public CVector PaintPoint
        {
            get { return paintPoint; }
        }

        #endregion

        #region METHODS

        /// <summary>
        /// One value per image channel. Existing entries are kept in place, so what is bound to
        /// them stays valid; a new channel starts at 1.
        /// </summary>
        protected void UpdateChannelValues()
        {
            if (layer == null || layer.Image == null) return;

            VoxelImage image = layer.Image;
            for (int i = 0; i < image.Channels.Count; i++)
            {
                ChannelEditingOptions opt = i < layer.EditingOptions.Count ? layer.EditingOptions[i] : null;
                if (i < channelValues.Count)
                {
                    channelValues[i].Name = image.Channels[i].ChannelType;
                    channelValues[i].EditingOptions = opt;
                }
                else
                {
                    channelValues.Add(new ChannelValue(image.Channels[i].ChannelType, 1.0, opt));
                }
            }
            while (channelValues.Count > image.Channels.Count)
            {
                channelValues.RemoveAt(channelValues.Count - 1);
            }
        }

        protected void UpdatePaintPoint(Viewer camera)
        {
            paintPoint = camera.Mouse3d;
            tangentPlane.Origin = paintPoint;
            tangentPlane.Normal = camera.VZ;
        }

        protected void EndStroke()
        {
            if (!isPainting) return;
            isPainting = false;
            currentTool.EndDrawAt(paintPoint, this);
        }

        public override void Render(RenderingContext rc)
        {
            if (layer == null || currentTool == null) return;
            currentTool.Render(rc, this);
        }

        public override bool OnMouseDown(Viewer camera, ViewportMouseEventArgs e)
        {
            if (layer == null || currentTool == null) return false;
            if (e.Button != ViewportMouseEventArgs.BUTTON.LEFT) return false;
            // A press beside the model is left to selection and camera.
            if (camera.IsMouseOnBackground) return false;

            UpdatePaintPoint(camera);
            if (channelValues.Count != layer.Image.Channels.Count) UpdateChannelValues();

            layer.StoreUndo();
            isPainting = true;
            currentTool.BeginDrawAt(paintPoint, this);
            layer.RequestRecompose();
            return true;
        }

        public override bool OnMouseMove(Viewer camera, ViewportMouseEventArgs e)
        {
            if (layer == null) return false;
            if (!camera.IsMouseOnBackground) UpdatePaintPoint(camera);
            if (!isPainting) return false;

            if (!camera.IsMouseOnBackground)
            {
                currentTool.DrawAt(paintPoint, this);
                layer.RequestRecompose();
            }
            return true;
        }

        public override bool OnMouseUp(Viewer camera, ViewportMouseEventArgs e)
        {
            if (!isPainting) return false;
            EndStroke();
            return true;
        }

        protected override void Deactivate()
        {
            EndStroke();
            base.Deactivate();
        }

        #endregion

        #region UI

        /// <summary>
        /// Tool buttons, brush settings and one slider per channel value.
        /// </summary>
        public void BuildUI(UICreationContext uc)
        {
            uc.PushHorizontalStackPanel();
            foreach (PaintToolDraw t in PaintTools)
            {
                PaintToolDraw tool = t;
                Image img = new Image() { Source = tool.Icon, Width = 16, Height = 16 };
                Button btn = uc.AddButton(img);
                btn.ToolTip = tool.Name;
                btn.Click += delegate(object o, RoutedEventArgs e) { CurrentTool = tool; };
            }
            uc.PopPanel();

            uc.AddSliderWithText(currentBrush.Radius, 0.001, 1, "radius", "Radius", currentBrush);
            uc.AddSliderWithText(currentBrush.Hardness, 0, 1, "hardness", "Hardness", currentBrush);

            DataTemplate template = new DataTemplate(typeof(ChannelValue));
            FrameworkElementFactory slider = new FrameworkElementFactory(typeof(SliderWithText));
            slider.SetValue(SliderWithText.MinimumProperty, 0.0);
            slider.SetValue(SliderWithText.MaximumProperty, 1.0);
            slider.SetBinding(SliderWithText.ValueProperty, new Binding("Value") { Mode = BindingMode.TwoWay });
            slider.SetBinding(SliderWithText.LabelTextProperty, new Binding("Name"));
            template.VisualTree = slider;

            ItemsControl values = uc.AddItemsControl(channelValues);
            values.ItemTemplate = template;
        }

        #endregion
    }
}
