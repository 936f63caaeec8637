/*
 * Message processing states; Unknown is zero and therefore the default.
 */
namespace ObriNo.Scanning.Wpf.Models
{
    public enum OmsMessageStatus
    {
        Unknown,
        Queued,
        Processing,
        Complete,
        Failed,
        Aborted,
        Deferred,
        Cancelled
    }
}
