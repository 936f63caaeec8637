using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main
{
    /// <summary>
    /// Interaction logic for MainModuleView.xaml
    /// </summary>
    public partial class MainModuleView : UserControl
    {
        public MainModuleView()
        {
            // Creates the named XAML elements; Caliburn.Micro conventions match names to view-model
            // members.
            InitializeComponent();
        }
    }
}
