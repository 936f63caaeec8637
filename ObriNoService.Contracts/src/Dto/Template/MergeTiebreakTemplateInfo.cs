using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Template
{
    /// <summary>
    /// A merge tiebreak and the scores it applies to.
    /// </summary>
    public class MergeTiebreakTemplateInfo
    {
        public int TiebreakId { get; set; }
        public MergeTiebreakApplication AppliesTo { get; set; }
    }
}
