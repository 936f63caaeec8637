/*
 * Empty class used as the Main module's icon object.
 */
using System.Reactive.Disposables;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main
{
    public class MainIconViewModel
    {
    }
}
