/*
 * Holds the passings recorded at one loop, together with that loop's id and name.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Analysis
{
    public class PassingAnalysisLoop
    {
        public int LoopId { get; set; }
		public string LoopName { get; set; }
		public PassingAnalysisPassing[] Passings { get; set; }
	}
}
