/*
 * A change to a loop: None (the zero default), Added or Removed.
 */
namespace ObriNo.Core.Enums
{
    public enum LoopChange
    {
        None = 0,
        Added = 1,
        Removed = 2
    }
}
