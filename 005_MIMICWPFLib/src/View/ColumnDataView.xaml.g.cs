namespace MIMICWPFLib.View {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// ColumnDataView
    /// </summary>
    public partial class ColumnDataView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 16 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal System.Windows.Controls.Expander ColumnExpander;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal System.Windows.Controls.ListBox columnlistdg;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal Microsoft.Windows.Controls.DataGrid datapreviewdg;
        
        #line default
        #line hidden
        
        
        #line 64 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal Microsoft.Windows.Controls.DataGridTextColumn dateColumn;
        
        #line default
        #line hidden
        
        
        #line 69 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal Microsoft.Windows.Controls.DataGridTextColumn dgColumn;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal Microsoft.Windows.Controls.DataGridTextColumn dgColumn1;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal Microsoft.Windows.Controls.DataGridTextColumn dgColumn2;
        
        #line default
        #line hidden
        
        
        #line 85 "..\..\..\ViewCS\ColumnDataView.xaml"
        internal Microsoft.Windows.Controls.DataGridTextColumn dgColumn3;
        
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
            System.Uri resourceLocater = new System.Uri("/TalbeVel;component/view/columndataview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\ViewCS\ColumnDataView.xaml"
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
            this.ColumnExpander = ((System.Windows.Controls.Expander)(target));
            
            #line 16 "..\..\..\ViewCS\ColumnDataView.xaml"
            this.ColumnExpander.Expanded += new System.Windows.RoutedEventHandler(this.ExpandedEvent);
            
            #line default
            #line hidden
            
            #line 17 "..\..\..\ViewCS\ColumnDataView.xaml"
            this.ColumnExpander.Collapsed += new System.Windows.RoutedEventHandler(this.CollapsedEvent);
            
            #line default
            #line hidden
            return;
            case 2:
            this.columnlistdg = ((System.Windows.Controls.ListBox)(target));
            
            #line 31 "..\..\..\ViewCS\ColumnDataView.xaml"
            this.columnlistdg.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ColumnListDgSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 3:
            this.datapreviewdg = ((Microsoft.Windows.Controls.DataGrid)(target));
            
            #line 57 "..\..\..\ViewCS\ColumnDataView.xaml"
            this.datapreviewdg.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(this.DGMouseUpEvent);
            
            #line default
            #line hidden
            return;
            case 4:
            this.dateColumn = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
            return;
            case 5:
            this.dgColumn = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
            return;
            case 6:
            this.dgColumn1 = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
            return;
            case 7:
            this.dgColumn2 = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
            return;
            case 8:
            this.dgColumn3 = ((Microsoft.Windows.Controls.DataGridTextColumn)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
