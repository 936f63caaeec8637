/*
 * Session event kinds numbered 0 to 8 in declaration order, with None as zero. Red flag and full
 * course yellow each have related members.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum SessionEventTypeInfo : int
    {
        None = 0,
        RedFlag = 1,
        RedFlagRestart = 2,
        SessionStart = 3,
        FalseStart = 4,
        ChequeredFlag = 5,
        RedFlagRollback = 6,
        FullCourseYellow = 7,
        EndFullCourseYellow = 8
    }
}
