/*
 * Group kinds used on import, with None as the zero default.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public enum GroupTypeInfo : int
    {
        None = 0,
        Mixed = 1,
        Split = 2
    }
}
