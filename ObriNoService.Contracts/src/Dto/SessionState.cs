/*
 * Session states with Unknown as zero. Values 1 to 5 share names and numbers with
 * SessionListStatusInfo.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum SessionState : int
    {
        Unknown = 0,
        NotStarted = 1,
        InProgress = 2,
        Finished = 3,
        ResultConfirmed = 4,
        RedFlag = 5
    }
}
