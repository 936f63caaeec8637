// Stand-in for the MahApps.Metro library (not served here): the on/off switch of the class settings view. It is a
// toggle button (IsChecked) with the plain look of a check box.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class ToggleSwitch : CheckBox
    {
    }
}
