/*
 * Penalty kinds held as int constants rather than an enum, so any int can be stored and compared
 * against them. None is 0 and the highest, Disqualify, is 9.
 */
namespace ObriNo.Core.Enums
{
    public static class PenaltyType
    {
        public const int None = 0;
        public const int Positions = 1;
        public const int Points = 2;
        public const int Laps = 3;
        public const int Seconds = 4;
        public const int Grid = 5;
        public const int Exclusion = 6;
        public const int DelBestLaps = 7;
        public const int PositionInClass = 8;
        public const int Disqualify = 9;
    }
}
