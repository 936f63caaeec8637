/*
 * Icon control whose default style is looked up by its own type, Scanner.
 */
using ObriNo.Scanning.Wpf.Infrastructure;
using System.Windows;

namespace ObriNo.Scanning.Wpf.Icons
{
    public class Scanner : IconControlBase
    {
        static Scanner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Scanner), new FrameworkPropertyMetadata(typeof(Scanner)));
        }

    }
}
