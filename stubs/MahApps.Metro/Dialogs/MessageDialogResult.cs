// Stand-in for the MahApps.Metro library (not served here): the button a message dialog was closed with.
namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }
}
