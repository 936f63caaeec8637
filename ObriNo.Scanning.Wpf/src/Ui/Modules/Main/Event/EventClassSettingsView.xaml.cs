/*
 * Code-behind for a WPF user control: the constructor builds the XAML layout, and the grid's edit
 * handler leaves edits uncancelled.
 */
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Event class settings.
    /// </summary>
    public partial class EventClassSettingsView : UserControl
    {
        public EventClassSettingsView()
        {
            // Loads the companion XAML, which creates the controls and attaches handlers such as
            // the one below.
            InitializeComponent();
        }

        /// <summary>
        /// Leaves e.Cancel unset, so the grid goes ahead with each edit.
        /// </summary>
        private void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
        }
    }
}
