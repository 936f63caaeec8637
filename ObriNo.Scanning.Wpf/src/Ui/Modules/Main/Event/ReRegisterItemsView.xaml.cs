/*
 * WPF user control code-behind whose constructor only loads the paired XAML layout.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event {
    public partial class ReRegisterItemsView : UserControl {
        public ReRegisterItemsView() {
            InitializeComponent();
        }
    }
}
