using CGeometrica;
using RenderingGeneric;

using WPFControlExtensions;

namespace MonolithCore
{
    //****************************************************
    // CDialogPopupUniqueWithLayer class
    //
    // abstract class for dialog popups that should be unique 
    // and work on a specific layer
    //
    //****************************************************
    public class CDialogPopupUniqueWithLayer : CDialogPopupOkCancel
    {
        protected VoxelLayerBaked layer;

        public CDialogPopupUniqueWithLayer()
            : base()
        {
        }

        /// <summary>
        /// Notify the dialog, that the ok-button was pressed.
        /// </summary>
        public override void OnOk()
        {
            // Results are applied before the base OK handling runs.
            Apply();
            base.OnOk();
        }

        /// <summary>
        /// Notify the dialog, that the cancel button was pressed.
        /// </summary>
        public override void OnCancel()
        {
            base.OnCancel();
        }

        /// <summary>
        /// the layer object, null if none is selected.
        /// </summary>
        public VoxelLayerBaked Layer
        {
            get { return layer; }
            set
            {
                // Assigning the same layer again raises no change notification.
                if (layer == value)
                    return;
                layer = value;
                NotifyPropertyChanged("Layer");
            }
        }

        /// <summary>
        /// Notify the dialog to apply its results 
        /// </summary>
        public virtual void Apply()
        {
        }

        /// <summary>
        /// Dismissing rolls back the layer with Undo, so changes are kept only via Apply on OK.
        /// </summary>
        public override void Dismiss()
        {
            if (Layer != null)
                Layer.Undo();

            base.Dismiss();
        }

        public virtual void CShow(VoxelLayerBaked _layer, double _x = -1, double _y = -1)
        {
            // A negative coordinate means the dialog opens at the mouse position.
            if (_x < 0 || _y < 0)
                CShowAtMouse();
            else
                CShow(_x, _y);

            // A null layer still shows the dialog but leaves the current Layer unchanged.
            if (_layer == null)
                return;

            Layer = _layer;
        }

        public override void CHide()
        {
            // Clearing the layer first means a later Dismiss finds no layer to undo.
            Layer = null;
            base.CHide();
        }
    }
}
