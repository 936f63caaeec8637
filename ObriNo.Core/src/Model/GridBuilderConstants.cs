/*
 * Display strings for grid builder choices: which finals are run, how many practice sessions, how
 * drivers are grouped and how grids are laid out. A finals string lists its finals in order, so
 * "ABC" means A, B and C finals.
 */
namespace ObriNo.Core.Model
{
    public static class GridBuilderConstants
    {
        public const string AFinalOnly = "A";
        public const string AAndBFinal = "AB";

        public const string ABAndCFinal = "ABC";
        public const string ABCAndDFinal = "ABCD";
        public const string ABCDAndEFinal = "ABCDE";

        /// <summary>
        /// These are plain display labels, so compare against the constants rather than typed
        /// literal text.
        /// </summary>
        public const string NoPractice = "No Practice";
        public const string OnePractice = "One Session";
        public const string TwoPractice = "Two Sessions";

        public const string OddAndEventGroup = "Odds / Evens";

        public const string PracticeBeforeFirstHeat = "Before first heat(s)";

        public const string MixedGrids = "Mixed grids";
        public const string SplitGrids = "Split grids";
    }
}
