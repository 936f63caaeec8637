// Stand-in for the MahApps.Metro library (not served here): the message dialog that the app's IDialog shows.
// It is a small modal window over the MetroWindow, with the settings' button texts, on the window's dispatcher.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogManager
    {
        public static Task<MessageDialogResult> ShowMessageAsync(this MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            settings = settings ?? new MetroDialogSettings();
            return window.Dispatcher.InvokeAsync(() => Show(window, title, message, style, settings)).Task;
        }

        private static MessageDialogResult Show(Window owner, string title, string message, MessageDialogStyle style,
            MetroDialogSettings settings)
        {
            // MahApps.Metro draws the message dialog as an overlay inside the MetroWindow. This
            // stub instead opens a separate modal window over it, with its own nested message loop
            // through ShowDialog.
            var dialog = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = owner.IsVisible
                    ? WindowStartupLocation.CenterOwner
                    : WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false
            };
            if (owner.IsVisible)
            {
                dialog.Owner = owner;
            }

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 15, 0, 0)
            };
            var affirmative = new Button
            {
                Content = settings.AffirmativeButtonText,
                IsDefault = true,
                MinWidth = 80,
                Padding = new Thickness(10, 2, 10, 2)
            };
            affirmative.Click += (s, e) => dialog.DialogResult = true;
            buttons.Children.Add(affirmative);

            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                var negative = new Button
                {
                    Content = settings.NegativeButtonText,
                    IsCancel = true,
                    MinWidth = 80,
                    Margin = new Thickness(10, 0, 0, 0),
                    Padding = new Thickness(10, 2, 10, 2)
                };
                buttons.Children.Add(negative);
            }

            var panel = new StackPanel { Margin = new Thickness(20), MaxWidth = 500 };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(buttons);
            dialog.Content = panel;

            // The negative button (IsCancel), Esc or closing the window counts as the negative answer.
            var affirmed = dialog.ShowDialog() == true;
            return style == MessageDialogStyle.Affirmative || affirmed
                ? MessageDialogResult.Affirmative
                : MessageDialogResult.Negative;
        }
    }
}
