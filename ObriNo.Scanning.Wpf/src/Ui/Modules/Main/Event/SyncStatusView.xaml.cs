using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for SyncStatusView.xaml
    /// </summary>
    public partial class SyncStatusView : UserControl
    {
        /// <summary>
        /// Caliburn.Micro binds this view to its view model by naming convention, so the class name
        /// must stay in step with that model.
        /// </summary>
        public SyncStatusView()
        {
            InitializeComponent();
        }
    }
}
