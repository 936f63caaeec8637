/*
 * Scanned item kinds numbered from one; names also form image file names.
 */
namespace ObriNo.Scanning.Wpf.Models
{
    public enum ItemType
    {
        Tyre = 1,
        Chassis,
        Engine,
        ScrutineeringCard
    }
}
