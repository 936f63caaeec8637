/*
 * Sources of timing: None is zero, followed by Transponder and Photocell.
 */
namespace ObriNo.Core.Enums
{
    public enum TimingSource
    {
        None = 0,
        Transponder = 1,
        Photocell = 2
    }
}
