using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Settings
{
    /// <summary>
    /// Interaction logic for SettingsIconView.xaml
    /// </summary>
    public partial class SettingsIconView : UserControl
    {
        public SettingsIconView()
        {
            // Creates the named XAML elements; Caliburn.Micro conventions match names to view-model
            // members.
            InitializeComponent();
        }
    }
}
