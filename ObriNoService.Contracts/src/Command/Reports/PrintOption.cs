namespace ObriNoService.Contracts.Command.Reports
{
    /// <summary>
    /// Print settings for one printer when reports are reissued.
    /// </summary>
    public class PrintOption
    {
    }
}
