/*
 * Methods for ordering a grid, as int constants from 1 to 6; no constant is zero.
 */
namespace ObriNo.Core.Model
{
    public static class GridType
    {
        public const int BestLaptime = 1;
        public const int PointsHighLow = 2;
        public const int PointsLowHigh = 3;
        public const int RaceFinishingOrder = 4;
        public const int MergeResult = 5;
        public const int SecondBestLaptime = 6;
    }
}
