using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for ClassView.xaml
    /// </summary>
    public partial class ClassView : UserControl
    {
        public ClassView()
        {
            InitializeComponent();
        }
    }
}
