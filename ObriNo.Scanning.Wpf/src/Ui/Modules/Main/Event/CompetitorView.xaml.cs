using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for CompetitorView.xaml
    /// </summary>
    public partial class CompetitorView : UserControl
    {
        public CompetitorView()
        {
            // Creates the named XAML elements; Caliburn.Micro conventions match names to view-model
            // members.
            InitializeComponent();
        }
    }
}
