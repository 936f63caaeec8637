using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// Base of the module icons: a control drawn entirely by the style keyed on its type.
    /// </summary>
    public class IconControlBase : Control
    {
    }
}
