/*
 * Kinds of session list entry, with Unknown as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum SessionListTypeInfo
    {
        Unknown = 0,
        Session = 1,
        Merge = 2,
        Break = 3
    }
}
