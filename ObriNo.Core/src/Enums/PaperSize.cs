/*
 * Paper sizes for reports; A4 is zero, so it is the default.
 */
namespace ObriNo.Core.Enums
{
    public enum PaperSize
    {
        A4 = 0,
        Letter = 1,
        Legal = 2
    }
}
