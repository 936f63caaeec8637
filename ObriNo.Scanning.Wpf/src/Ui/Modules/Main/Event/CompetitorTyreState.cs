/*
 * Three-level state, None, Partial or All; None is zero and the default.
 */
namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public enum CompetitorTyreState
    {
        None,
        Partial,
        All
    }
}
