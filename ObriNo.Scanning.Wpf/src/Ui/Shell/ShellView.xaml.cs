/*
 * Window code-behind that loads its XAML content and then registers itself through
 * Dialog.RegisterWindow.
 */
using ObriNo.Core.UI.Infrastructure;

namespace ObriNo.Scanning.Wpf.Ui.Shell
{
    public partial class ShellView
    {
        public ShellView()
        {
            InitializeComponent();
            Dialog.RegisterWindow(this);
        }
    }
}
