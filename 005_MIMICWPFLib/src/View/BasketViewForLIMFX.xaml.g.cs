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
    /// BasketViewForLIMFX
    /// </summary>
    public partial class BasketViewForLIMFX : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        
        #line 22 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        internal System.Windows.Controls.TextBox EnteredQuery;
        
        #line default
        #line hidden
        
        
        #line 26 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        internal System.Windows.Controls.Button BtnAddQuery;
        
        #line default
        #line hidden
        
        
        #line 37 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        internal Microsoft.Windows.Controls.DataGrid basketDG;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        internal Microsoft.Windows.Controls.IntegerUpDown ExecUnitCount;
        
        #line default
        #line hidden
        
        
        #line 62 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        private System.Windows.Controls.ComboBox ExecUnitcombobox;
        
        #line default
        #line hidden
        
        
        #line 68 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        internal System.Windows.Controls.Button BtnShowQuery;
        
        #line default
        #line hidden
        
        
        #line 73 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        internal System.Windows.Controls.Button BtnClear;
        
        #line default
        #line hidden
        
        
        #line 78 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
        internal System.Windows.Controls.Button BtnBasketSettings;
        
        #line default
        #line hidden
        
        
        #line 89 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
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
            System.Uri resourceLocater = new System.Uri("/TalbeVel;component/view/basketviewforlimfx.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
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
            this.EnteredQuery = ((System.Windows.Controls.TextBox)(target));
            return;
            case 2:
            this.BtnAddQuery = ((System.Windows.Controls.Button)(target));
            
            #line 27 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
            this.BtnAddQuery.Click += new System.Windows.RoutedEventHandler(this.BtnAddQueryClick);
            
            #line default
            #line hidden
            return;
            case 3:
            this.basketDG = ((Microsoft.Windows.Controls.DataGrid)(target));
            return;
            case 5:
            this.ExecUnitCount = ((Microsoft.Windows.Controls.IntegerUpDown)(target));
            return;
            case 6:
            this.ExecUnitcombobox = ((System.Windows.Controls.ComboBox)(target));
            
            #line 63 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
            this.ExecUnitcombobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ExecUnitSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 7:
            this.BtnShowQuery = ((System.Windows.Controls.Button)(target));
            
            #line 68 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
            this.BtnShowQuery.Click += new System.Windows.RoutedEventHandler(this.BtnShowQueryClick);
            
            #line default
            #line hidden
            return;
            case 8:
            this.BtnClear = ((System.Windows.Controls.Button)(target));
            
            #line 73 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
            this.BtnClear.Click += new System.Windows.RoutedEventHandler(this.BtnClearClick);
            
            #line default
            #line hidden
            return;
            case 9:
            this.BtnBasketSettings = ((System.Windows.Controls.Button)(target));
            
            #line 78 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
            this.BtnBasketSettings.Click += new System.Windows.RoutedEventHandler(this.ShowBasketSettings);
            
            #line default
            #line hidden
            return;
            case 10:
            this.SendToTable = ((System.Windows.Controls.Button)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            if (connectionId == 4) {
                
                #line 55 "..\..\..\ViewCS\BasketViewForLIMFX.xaml"
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.DeleteClick);
                
                #line default
                #line hidden
            }
        }
    }
}
