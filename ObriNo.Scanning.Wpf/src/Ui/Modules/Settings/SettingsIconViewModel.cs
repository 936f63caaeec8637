/*
 * Declares a view model class that has no members or behaviour.
 */
namespace ObriNo.Scanning.Wpf.Ui.Modules.Settings
{
    public class SettingsIconViewModel
    {
    }
}
