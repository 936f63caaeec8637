/*
 * Session list statuses whose values 1 to 5 match SessionState by name and number. A separate
 * block runs from 10 to 12, and none is zero.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum SessionListStatusInfo : int
    {
        NotStarted = 1,
        InProgress = 2,
        Finished = 3,
        ResultConfirmed = 4,
        RedFlag = 5,
        NoResult = 10,
        PartialResultAvailable = 11,
        ResultAvailable = 12
    }
}
