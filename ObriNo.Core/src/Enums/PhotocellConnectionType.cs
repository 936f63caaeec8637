/*
 * How a photocell is connected, serial or network; values start at 1.
 */
namespace ObriNo.Core.Enums
{
    public enum PhotocellConnectionType
    {
        Serial = 1,
        Network = 2
    }
}
