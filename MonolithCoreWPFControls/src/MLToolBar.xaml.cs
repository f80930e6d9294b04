/*
 * Tracks the MLLayerUIManager assigned as DataContext and subscribes to change notifications from
 * its ToolPrototypes collection.
 */
using System.Windows;
using System.Windows.Controls;

namespace MonolithCoreWPFControls
{
    /// <summary>
    /// Interaction logic for MLToolBar.xaml
    /// </summary>
    public partial class MLToolBar : UserControl
    {
        public MLToolBar()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(MLToolBar_DataContextChanged);
        }

        MonolithCore.MLLayerUIManager uiMan = null;
        public MonolithCore.MLLayerUIManager UIMan
        {
            get { return uiMan; }
        }

        void MLToolBar_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Re-assigning the same manager returns early, so its collection is not subscribed a
            // second time.
            if (UIMan == e.NewValue)
                return;

            // Any DataContext that is not a manager sets uiMan to null, and nothing is subscribed.
            uiMan = e.NewValue as MonolithCore.MLLayerUIManager;
            if (uiMan == null)
                return;

            uiMan.ToolPrototypes.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ToolPrototypes_CollectionChanged);
        }

        void ToolPrototypes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            
        }
    }
}
