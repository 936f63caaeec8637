/*
 * Code-behind whose constructor builds this control's visual tree from its XAML markup.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event {
    public partial class SearchView : UserControl {
        public SearchView() {
            InitializeComponent();
        }
    }
}
