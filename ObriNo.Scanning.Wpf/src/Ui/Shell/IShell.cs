namespace ObriNo.Scanning.Wpf.Ui.Shell
{
    /// <summary>
    /// The root screen the app shows in its window.
    /// </summary>
    public interface IShell
    {
    }
}
