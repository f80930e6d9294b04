/*
 * Shows one reusable dialog that previews a channel filter on a baked voxel layer. Opening it
 * creates a new filter from the given one, stores an undo point and applies the filter at once.
 * Every later filter update or channel checkbox toggle calls Apply again. Apply first reverts to
 * the undo point and then reruns the filter on the editable channels, so previews never stack.
 * Hiding the dialog unsubscribes from the filter and empties the panel.
 */
using MonolithLib;
using WPFControlExtensions;

namespace MonolithCore
{
    public class CFilterDialog : CDialogPopupUniqueWithLayer
    {
        public static CFilterDialog FilterDialog;    

        static public void Show(VoxelLayerBaked _layer, VoxelChannelFilter _filter, double _x = -1, double _y = -1)
        {
            // The instance is created on first use and reused after that, so repeated calls
            // reconfigure the same dialog instead of opening new ones.
            if( FilterDialog == null ) FilterDialog = new CFilterDialog();
            FilterDialog.CShow(_layer,_filter, _x, _y);
        }

        protected FilterPanel FilterPanel = new FilterPanel();
        public CFilterDialog()
        {
            ClientContent = FilterPanel;
        }

        public override void Apply()
        {
            // Reverts the previous preview before applying again. This relies on CShow having
            // stored an undo point before the first Apply.
            if( Layer != null )
                Layer.Undo();
            base.Apply();
            if (Layer == null || FilterPanel.Filter==null)
                return;
            Layer.StoreUndo();
            foreach (var editingOptions in Layer.EditingOptions)
            {
                if (!editingOptions.IsEditable)
                    continue;
                // The filter reads from and writes to the same channel, so each editable channel
                // is replaced in place.
                FilterPanel.Filter.Apply(Layer.Image.GetChannel(editingOptions.Name), Layer.Image.GetChannel(editingOptions.Name), null, VoxelCompositionFunction.Copy);
            }
            Layer.RequestRecompose();
        }

        public virtual void CShow(VoxelLayerBaked _layer, VoxelChannelFilter _filter, double _x = -1, double _y = -1)
        {
            base.CShow(_layer, _x, _y);

            if(_filter == null || _layer == null )
                return;

            FilterPanel.Clear();
            FilterPanel.Filter = _filter.Create();
            // This is the undo point that the Undo at the start of Apply returns to.
            Layer.StoreUndo();
            Apply();

            FilterPanel.UI.AddTextBlock("Channels");
            for (int i = 0; i < Layer.Image.Channels.Count; i++)
            {
                // Copies the loop index so each handler changes its own channel, not the final
                // value of i. The loop assumes EditingOptions has at least one entry for each
                // image channel.
                int j = i;
                FilterPanel.UI.AddCCheckBox(Layer.EditingOptions[i].IsEditable, Layer.EditingOptions[i].Name).OnCheckChanged += (o, e) =>
                {
                    Layer.EditingOptions[j].IsEditable = e.Checked;
                    Apply();
                };
            }
            FilterPanel.Filter.OnFilterUpdate += Filter_OnFilterUpdate;
        }
        public override void CHide()
        {
            if (FilterPanel.Filter != null)
            {
                FilterPanel.Filter.OnFilterUpdate -= Filter_OnFilterUpdate;
            }
            FilterPanel.Clear();
            base.CHide();
        }

        void Filter_OnFilterUpdate(object sender, VoxelChannelFilter.VoxelChannelFilterUpdateEventArgs e)
        {
            Apply();
        }
    }
}
