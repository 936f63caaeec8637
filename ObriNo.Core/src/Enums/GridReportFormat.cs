/*
 * Grid report layouts; FullSheet is zero, so it is the default.
 */
namespace ObriNo.Core.Enums
{
    public enum GridReportFormat
    {
        FullSheet = 0,
        List = 1,
        FullSheetInverse = 2
    }
}
