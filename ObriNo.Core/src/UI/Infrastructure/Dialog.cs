using System;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace ObriNo.Core.UI.Infrastructure
{
    /// <summary>
    /// Shows message dialogs over the window that registered itself (the app's main window registers when made).
    /// </summary>
    public class Dialog : IDialog
    {
        // The window is kept inside the delegate, so that this class loads without WPF.
        private static Func<string, string, MessageDialogStyle, MetroDialogSettings, Task<MessageDialogResult>> _show;

        public static void RegisterWindow(MetroWindow window)
        {
            _show = (title, message, style, settings) => window.ShowMessageAsync(title, message, style, settings);
        }

        public Task<MessageDialogResult> ShowMessageAsync(string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            if (_show == null)
            {
                throw new InvalidOperationException("No window is registered to show the dialog over.");
            }

            return _show(title, message, style, settings);
        }
    }
}
