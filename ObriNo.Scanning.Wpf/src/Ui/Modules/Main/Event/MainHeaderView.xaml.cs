using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for MainHeaderView.xaml
    /// </summary>
    public partial class MainHeaderView : UserControl
    {
        public MainHeaderView()
        {
            InitializeComponent();
        }
    }
}
