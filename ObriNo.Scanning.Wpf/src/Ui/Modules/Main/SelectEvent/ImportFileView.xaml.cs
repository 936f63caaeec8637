/*
 * Code-behind for a WPF user control; its constructor just loads the XAML layout via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    /// <summary>
    /// Interaction logic for ImportFileView.xaml
    /// </summary>
    public partial class ImportFileView : UserControl
    {
        public ImportFileView()
        {
            InitializeComponent();
        }
    }
}
