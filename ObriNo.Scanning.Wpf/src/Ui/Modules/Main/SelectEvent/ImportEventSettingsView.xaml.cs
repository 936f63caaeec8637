/*
 * Code-behind for a WPF user control whose only logic is the constructor loading its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    /// <summary>
    /// Interaction logic for ImportEventSettingsView.xaml
    /// </summary>
    public partial class ImportEventSettingsView : UserControl
    {
        public ImportEventSettingsView()
        {
            InitializeComponent();
        }
    }
}
