/*
 * One passing in an analysis view, with its time, noise, signal and hit readings, its source and
 * its transponder. The event competitor id is nullable, so a passing need not be tied to a
 * competitor.
 */
using System;
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Analysis
{
    public class PassingAnalysisPassing
    {
        public DateTime Time { get; set; }
		public int Noise { get; set; }
		public int Signal { get; set; }
		public int Hits { get; set; }
		public PassingSource Source { get; set; }
		public int TransponderNumber { get; set; }
		public int TransponderId { get; set; }
		public int? EventCompetitorId { get; set; }
	}
}
