/*
 * Icon control whose default style is looked up by its own type, Search.
 */
using ObriNo.Scanning.Wpf.Infrastructure;
using System.Windows;

namespace ObriNo.Scanning.Wpf.Icons
{
    public class Search : IconControlBase
    {
        static Search()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Search), new FrameworkPropertyMetadata(typeof(Search)));
        }

    }
}
