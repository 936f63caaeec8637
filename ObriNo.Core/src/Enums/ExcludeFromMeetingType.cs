/*
 * Kinds of exclusion from a meeting; NotSet, zero, means none is recorded.
 */
namespace ObriNo.Core.Enums
{
    public enum ExcludeFromMeetingType
    {
        NotSet = 0,
        Exclusion = 1,
        Disqualification = 2
    }
}
