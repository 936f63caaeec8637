/*
 * Code-behind for a WPF user control whose content is defined entirely in its XAML markup.
 */
namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports {
    
    
    /// <summary>
    /// RestrictedTyreUsageReportView
    /// </summary>
    public partial class RestrictedTyreUsageReportView : System.Windows.Controls.UserControl {
        
        public RestrictedTyreUsageReportView() {
            // Loads the XAML-defined elements; named elements stay unset until this call runs.
            InitializeComponent();
        }
    }
}
