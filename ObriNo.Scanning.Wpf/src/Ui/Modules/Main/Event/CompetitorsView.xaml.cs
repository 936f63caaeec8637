using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for CompetitorsView.xaml
    /// </summary>
    public partial class CompetitorsView : UserControl
    {
        public CompetitorsView()
        {
            // InitializeComponent loads the XAML; named elements stay null until it runs, so keep
            // any added setup after it.
            InitializeComponent();
        }
    }
}
