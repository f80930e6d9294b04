namespace MonolithCore {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    
    
    public class Transform3dUI : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        #line 100 "..\..\..\..\MonolithCore\Code\transform3dui.xaml"
        internal System.Windows.Controls.Slider SliderXX;
        
        #line default
        #line hidden
        
        #line 108 "..\..\..\..\MonolithCore\Code\transform3dui.xaml"
        internal System.Windows.Controls.Slider SliderYY;
        
        #line default
        #line hidden
        
        #line 115 "..\..\..\..\MonolithCore\Code\transform3dui.xaml"
        internal System.Windows.Controls.Slider SliderZZ;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// Transform3dUI
        /// </summary>
        public Transform3dUI() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MonolithCore;component/transform3dui.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\MonolithCore\Code\transform3dui.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.SliderXX = ((System.Windows.Controls.Slider)(target));
            return;
            case 2:
            this.SliderYY = ((System.Windows.Controls.Slider)(target));
            return;
            case 3:
            this.SliderZZ = ((System.Windows.Controls.Slider)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
