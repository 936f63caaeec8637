/*
 * Code-behind for a WPF user control whose constructor does nothing but load its XAML via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for TmsMessageStateView.xaml
    /// </summary>
    public partial class TmsMessageStateView : UserControl
    {
        public TmsMessageStateView()
        {
            InitializeComponent();
        }
    }
}
