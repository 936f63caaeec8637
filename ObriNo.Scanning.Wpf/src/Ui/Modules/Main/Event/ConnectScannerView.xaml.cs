/*
 * Code-behind for a user control that only loads its XAML markup and holds no logic of its own.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for ConnectScannerView.xaml
    /// </summary>
    public partial class ConnectScannerView : UserControl
    {
        public ConnectScannerView()
        {
            InitializeComponent();
        }
    }
}
