#pragma warning disable 1591

namespace Eco.View.Dialogs {
    
    
    /// <summary>
    /// ExportOptionsPanel
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class ExportOptionsPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 27 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.GroupBox ExportOptionsGroup;
        
        #line default
        #line hidden
        
        
        #line 128 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbCD;
        
        #line default
        #line hidden
        
        
        #line 143 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbCMD;
        
        #line default
        #line hidden
        
        
        #line 158 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbAD;
        
        #line default
        #line hidden
        
        
        #line 173 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbRD;
        
        #line default
        #line hidden
        
        
        #line 188 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbRMD;
        
        #line default
        #line hidden
        
        
        #line 203 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbMD;
        
        #line default
        #line hidden
        
        
        #line 218 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbPL;
        
        #line default
        #line hidden
        
        
        #line 233 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbTP;
        
        #line default
        #line hidden
        
        
        #line 248 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbRT;
        
        #line default
        #line hidden
        
        
        #line 263 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbNM;
        
        #line default
        #line hidden
        
        
        #line 278 "..\..\..\dialogs\ExportOptionsPanel.xaml"
        internal System.Windows.Controls.CheckBox cbDM;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.30319.1")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/EcoStudy;component/dialogs/exportoptionspanel.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\dialogs\ExportOptionsPanel.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.30319.1")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification="Generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId="_Controls", Justification="Generated code.")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.ExportOptionsGroup = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 2:
            this.cbCD = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 3:
            this.cbCMD = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 4:
            this.cbAD = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 5:
            this.cbRD = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 6:
            this.cbRMD = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 7:
            this.cbMD = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 8:
            this.cbPL = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 9:
            this.cbTP = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 10:
            this.cbRT = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 11:
            this.cbNM = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 12:
            this.cbDM = ((System.Windows.Controls.CheckBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
