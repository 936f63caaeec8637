/*
 * A group of classes from an import, with its format, template, practice, heat and final settings.
 * Several properties are computed from ClassGrouping on each read, so that array must be set
 * before they are used.
 */
using System;
using System.Linq;

namespace ObriNoService.Contracts.Dto.Import
{
    public class RaceClassGroupInfo
    {
        public Guid GroupId { get; set; }
		/// <summary>
		/// Sorts the member external ids and joins them with colons inside brackets, so the key
		/// does not depend on member order; ids B and A give [A:B].
		/// </summary>
		public string ClassKey { get { return "[" + string.Join(":", ClassGrouping.Select(x => x.ExternalId).OrderBy(x => x)) + "]"; } }
		/// <summary>
		/// Codes are sorted, then comma-joined, so codes X and K give K,X.
		/// </summary>
		public string ClassCodes { get { return string.Join(",", ClassGrouping.Select(x => x.ClassCode).OrderBy(x => x)); } }
		public string FormattedClassCodes { get { return string.Join(",", ClassGrouping.Select(x => x.FormattedClassCode).OrderBy(x => x)); } }
		public string Name { get; set; }
		public GroupedClassInfo[] ClassGrouping { get; set; }
		public GroupTypeInfo GroupType { get; set; }
		public int Sequence { get; set; }
		/// <summary>
		/// Sums the member competitor counts and gives 0 for an empty array; members with 3 and 5
		/// competitors give 8.
		/// </summary>
		public int NumberOfCompetitors { get { return ClassGrouping.Length != 0 ? ClassGrouping.Sum(g => g.NumberOfCompetitors) : 0; } }
		public ClassGroupFormatInfo Format { get; set; }
		public int Template { get; set; }
		public TemplateSessionDurationInfo[] TemplateDurations { get; set; }
		public ClassGroupPracticeType PracticeType { get; set; }
		public int NubmerOfHeats { get; set; }
		public int MaxOnGrid { get; set; }
		public int FinalAutoQualifiers { get; set; }
		public int NumberToPromote { get; set; }
		public bool SplitFinals { get; set; }
		public bool Removed { get; set; }
		public int? TrackId { get; set; }
		public short? ChampRound { get; set; }
	}
}
