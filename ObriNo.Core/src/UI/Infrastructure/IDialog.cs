using System.Threading.Tasks;
using MahApps.Metro.Controls.Dialogs;

namespace ObriNo.Core.UI.Infrastructure
{
    public interface IDialog
    {
        /// <summary>
        /// Shows a message over the app's window and gives the button pressed; callable from any thread.
        /// </summary>
        Task<MessageDialogResult> ShowMessageAsync(string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);
    }
}
