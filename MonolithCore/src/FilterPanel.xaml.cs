/*
 * Hosts the controls for one channel filter. Assigning Filter makes it the DataContext. When the
 * filter is not null, the panel is cleared and the filter builds its own controls with that
 * context pushed. Clear empties the controls and detaches the filter.
 */
using MonolithLib;
using System.Windows;
using System.Windows.Controls;
using WPFControlExtensions;

namespace MonolithCore
{
    /// <summary>
    /// Interaction logic for FilterPanel.xaml
    /// </summary>
    public partial class FilterPanel : UserControl
    {
        UICreationContext ui;
        VoxelChannelFilter filter;

        public FilterPanel()
        {
            InitializeComponent();
            ui = new WPFControlExtensions.UICreationContext(TargetPanel, RootPanel,null);
        }
        public UICreationContext UI
        {
            get { return ui; }
        }
        public void Clear()
        {
            UI.Clear();
            // With null, the setter only resets the filter and DataContext and does not rebuild
            // anything.
            Filter = null;
            DataContext = null;
        }
        public VoxelChannelFilter Filter
        {
            get { return filter; }
            set 
            {
                filter = value;
                DataContext = value; 
                if (filter != null)
                {
                    UI.Clear();
                    ui.PushDataContext(DataContext);
                    filter.BuildUI(ui);
                    ui.PopDataContext();
                }
            }
        }
    }
}
