namespace MIMICWPFLib.View {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// BasketViewForCS
    /// </summary>
    public partial class BasketViewForCS : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 8 "..\..\..\ViewCS\BasketViewForCS.xaml"
        internal Microsoft.Windows.Controls.DataGrid basketDG;
        
        #line default
        #line hidden
        
        
        #line 87 "..\..\..\ViewCS\BasketViewForCS.xaml"
        internal System.Windows.Controls.Button SendToTable;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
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
            System.Uri resourceLocater = new System.Uri("/TalbeVel;component/view/basketviewforcs.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\ViewCS\BasketViewForCS.xaml"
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
            
            #line 72 "..\..\..\ViewCS\BasketViewForCS.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.EditClick);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 73 "..\..\..\ViewCS\BasketViewForCS.xaml"
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.DeleteClick);
            
            #line default
            #line hidden
            return;
            case 3:
            this.basketDG = ((Microsoft.Windows.Controls.DataGrid)(target));
            
            #line 8 "..\..\..\ViewCS\BasketViewForCS.xaml"
            this.basketDG.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.BasketDgSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 85 "..\..\..\ViewCS\BasketViewForCS.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ShowCreateCurve);
            
            #line default
            #line hidden
            return;
            case 5:
            this.SendToTable = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
