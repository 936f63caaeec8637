/*
 * Grid status markers: None is zero, followed by Ok, Up and Down.
 */
namespace ObriNo.Core.Enums
{
    public enum GridStatus
    {
        None = 0,
        Ok = 1,
        Up = 2,
        Down = 3
    }
}
