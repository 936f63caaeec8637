using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Controls
{
    /// <summary>
    /// The views' command button; Caliburn binds it by its x:Name like any button.
    /// </summary>
    public class IconButton : Button
    {
    }
}
