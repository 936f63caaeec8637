/*
 * Code-behind for a WPF user control; the constructor does nothing beyond loading its XAML via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    /// <summary>
    /// Interaction logic for SelectEventView.xaml
    /// </summary>
    public partial class SelectEventView : UserControl
    {
        public SelectEventView()
        {
            InitializeComponent();
        }
    }
}
