/*
 * Progress of a merged result, from NoResult (zero) up to ResultConfirmed (three).
 */
namespace ObriNo.Core.Enums
{
    public enum MergeStatus
    {
        NoResult = 0,
        PartialResultAvailable = 1,
        ResultAvailable = 2,
        ResultConfirmed = 3
    }
}
