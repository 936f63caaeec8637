using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main
{
    /// <summary>
    /// Interaction logic for MainIconView.xaml
    /// </summary>
    public partial class MainIconView : UserControl
    {
        public MainIconView()
        {
            // Creates the named XAML elements; Caliburn.Micro conventions match names to view-model
            // members.
            InitializeComponent();
        }
    }
}
