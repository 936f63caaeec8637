/*
 * Multiline display models numbered from one, so a zero or default value matches none of them.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum MultilineDisplayModelInfo : int
    {
        Type1 = 1,
        Type2 = 2,
        Type3 = 3,
        Type4 = 4
    }
}
