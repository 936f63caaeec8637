/*
 * Icon control whose default style is looked up by its own type, Settings.
 */
using ObriNo.Scanning.Wpf.Infrastructure;
using System.Windows;

namespace ObriNo.Scanning.Wpf.Icons
{
    public class Settings : IconControlBase
    {
        static Settings()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Settings), new FrameworkPropertyMetadata(typeof(Settings)));
        }

    }
}
