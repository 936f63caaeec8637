using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    /// <summary>
    /// Interaction logic for TyreInfoView.xaml
    /// </summary>
    public partial class TyreInfoView : UserControl
    {
        public TyreInfoView()
        {
            InitializeComponent();
        }
    }
}
