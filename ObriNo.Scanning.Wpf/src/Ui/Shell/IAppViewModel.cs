namespace ObriNo.Scanning.Wpf.Ui.Shell
{
    /// <summary>
    /// The screen the shell shows: the modules, licence and update state.
    /// </summary>
    public interface IAppViewModel
    {
    }
}
