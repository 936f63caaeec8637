/*
 * Kinds of usage message; Unknown is zero and therefore the default.
 */
namespace ObriNo.Scanning.Wpf.OmsInterface
{
    public enum OmsMessageType
    {
        Unknown,
        TyreUsage,
        ChassisUsage,
        EngineUsage,
        ScrutineeringCard
    }
}
