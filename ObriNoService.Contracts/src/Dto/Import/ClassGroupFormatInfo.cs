/*
 * Class group formats used on import, with None as the zero default.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public enum ClassGroupFormatInfo : int
    {
        None = 0,
        Heats = 1,
        Template = 2
    }
}
