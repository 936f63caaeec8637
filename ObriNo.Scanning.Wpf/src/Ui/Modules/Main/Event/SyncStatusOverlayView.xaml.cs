/*
 * Plain WPF control: the constructor calls InitializeComponent to load its markup, nothing more.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event {
    public partial class SyncStatusOverlayView : UserControl {
        public SyncStatusOverlayView() {
            InitializeComponent();
        }
    }
}
