/*
 * Shows import settings for a given event asynchronously and hides them synchronously.
 */
using System.Threading.Tasks;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent
{
    public interface IImportEventSettingsViewModel
    {
        void Hide();

        Task Show(EventInfo result);
    }
}
