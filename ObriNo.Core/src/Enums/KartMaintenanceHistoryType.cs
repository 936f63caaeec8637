/*
 * Maintenance history entry kinds start at 1, so zero matches no member.
 */
namespace ObriNo.Core.Enums
{
    public enum KartMaintenanceHistoryType
    {
        Servicing = 1,
        Component = 2,
        Report = 3
    }
}
