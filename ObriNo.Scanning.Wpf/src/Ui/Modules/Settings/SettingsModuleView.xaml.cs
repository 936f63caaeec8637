/*
 * Code-behind for a WPF user control whose constructor only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Settings
{
    /// <summary>
    /// Interaction logic for SettingsModuleView.xaml
    /// </summary>
    public partial class SettingsModuleView : UserControl
    {
        public SettingsModuleView()
        {
            InitializeComponent();
        }
    }
}
