/*
 * Code-behind for a WPF user control whose constructor only builds its XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    /// <summary>
    /// Interaction logic for OnlineEventsView.xaml
    /// </summary>
    public partial class OnlineEventsView : UserControl
    {
        public OnlineEventsView()
        {
            InitializeComponent();
        }
    }
}
