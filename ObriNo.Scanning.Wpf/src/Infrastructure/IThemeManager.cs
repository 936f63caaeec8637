/*
 * Theme contract: initialise with the application, then switch themes; the selected theme may be
 * null.
 */
using System.Windows;
using MahApps.Metro.Controls;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    public interface IThemeManager
    {
        void Initialise(Application application);

        void SwitchTheme(Theme theme);

        Theme? GetSelectedTheme();
    }
}
