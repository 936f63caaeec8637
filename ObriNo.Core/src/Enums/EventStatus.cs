/*
 * Event lifecycle states, numbered 0 to 6; None is the zero default.
 */
namespace ObriNo.Core.Enums
{
    public enum EventStatus
    {
        None = 0,
        Manual = 1,
        Booked = 2,
        Imported = 3,
        InProgress = 4,
        Running = 5,
        Completed = 6
    }
}
