// Stand-in for the MahApps.Metro library (not served here): the window that the scanning app's shell view derives from,
// a plain WPF window here.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
