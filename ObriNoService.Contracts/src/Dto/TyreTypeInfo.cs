/*
 * Tyre types, with Unknown as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum TyreTypeInfo : int
    {
        Unknown = 0,
        Prime = 1,
        Option = 2,
        Wet = 3
    }
}
