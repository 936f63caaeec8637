/*
 * Describes one class within an imported class group, with its external id, two GUIDs, optional
 * race class and championship ids, codes, name and competitor groups. RaceClassGroupInfo builds
 * its keys from these ids and codes and sums their competitor counts.
 */
using System;
using System.Collections.Generic;

namespace ObriNoService.Contracts.Dto.Import
{
    public class GroupedClassInfo
    {
        public string ExternalId { get; set; }
		public Guid Id { get; set; }
		public Guid ClsId { get; set; }
		public int? RaceClassId { get; set; }
		public string ClassCode { get; set; }
		public string FormattedClassCode { get; set; }
		public string ClassName { get; set; }
		public int? ChampionshipId { get; set; }
		public int Sequence { get; set; }
		public int NumberOfCompetitors { get; set; }
		public bool HasGrids { get; set; }
		public string SubClass { get; set; }
		public IEnumerable<ImportCompetitorGroupInfo> CompetitorGroups { get; set; }
	}
}
