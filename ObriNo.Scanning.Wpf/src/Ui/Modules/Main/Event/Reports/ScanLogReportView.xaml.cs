/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    /// <summary>
    /// Interaction logic for ScanLogReportView.xaml
    /// </summary>
    public partial class ScanLogReportView : UserControl
    {
        public ScanLogReportView()
        {
            // Builds the markup's element tree; without this call the control would render empty.
            InitializeComponent();
        }
    }
}
