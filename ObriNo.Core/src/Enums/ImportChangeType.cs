/*
 * Kinds of change found when importing entries. Unknown, zero, is the default, and every other
 * kind has its own fixed value from 1 to 12.
 */
namespace ObriNo.Core.Enums
{
    public enum ImportChangeType
    {
        Unknown = 0,
        New = 1,
        Removed = 2,
        Name = 3,
        Number = 4,
        Transponder = 5,
        HireTransponder = 6,
        Novice = 7,
        SubClass = 8,
        Redact = 9,
        Licence = 10,
        Member = 11,
        LateEntry = 12
    }
}
