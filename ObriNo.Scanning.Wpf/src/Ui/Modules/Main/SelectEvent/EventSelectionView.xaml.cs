/*
 * Code-behind for a WPF user control; the constructor only calls InitializeComponent to build the
 * XAML-defined layout.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    /// <summary>
    /// Interaction logic for EventSelectionView.xaml
    /// </summary>
    public partial class EventSelectionView : UserControl
    {
        public EventSelectionView()
        {
            InitializeComponent();
        }
    }
}
