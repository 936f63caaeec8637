/*
 * Icon control whose default style is looked up by its own type, Scanning.
 */
using ObriNo.Scanning.Wpf.Infrastructure;
using System.Windows;

namespace ObriNo.Scanning.Wpf.Icons
{
    public class Scanning : IconControlBase
    {
        static Scanning()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Scanning), new FrameworkPropertyMetadata(typeof(Scanning)));
        }
    }
}
