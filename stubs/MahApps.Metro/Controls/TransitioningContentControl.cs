// Stand-in for the MahApps.Metro library (not served here): the content control that hosts the app's active screen;
// it shows its content as a plain ContentControl does, without a transition.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class TransitioningContentControl : ContentControl
    {
    }
}
