using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for AppDownloadView.xaml
    /// </summary>
    public partial class AppDownloadView : UserControl
    {
        public AppDownloadView()
        {
            InitializeComponent();
        }
    }
}
