/*
 * Holds no logic; nothing here maps an id to its code, so a code pairs with the id of the same
 * name.
 */
namespace ObriNo.Core.Model
{
	/// <summary>
	/// Session kinds as int constants with short codes. QuarterFinal and SemiFinal (9, 10) come
	/// after TimeTrial (8).
	/// </summary>
	public static class SessionType
	{
		/// <summary>
		/// Ids run from 1 to 10 with no gaps, so a new kind would take 11.
		/// </summary>
		public const int Practice = 1;
		public const int Qualifying = 2;
		public const int Race = 3;
		public const int Heat = 4;
		public const int CombinedQualifying = 5;
		public const int PreFinal = 6;
		public const int Final = 7;
		public const int TimeTrial = 8;
        public const int QuarterFinal = 9;
        public const int SemiFinal = 10;

		/// <summary>
		/// Codes overlap in letters: "QF" starts with "Q" and "PF", "QF" and "SF" end in "F", so
		/// compare whole codes, not prefixes.
		/// </summary>
		public const string PracticeCode = "PR";
		public const string QualifyingCode = "Q";
		public const string RaceCode = "R";
		public const string HeatCode = "H";
		public const string CombinedQualifyingCode = "CQ";
		public const string PreFinalCode = "PF";
        public const string QuarterFinalCode = "QF";
        public const string SemiFinalCode = "SF";
		public const string FinalCode = "F";		
		public const string TimeTrialCode = "TT";		
	}
}
