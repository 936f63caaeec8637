/*
 * Grid options for one template session, where the nullable ids and selection values can be left
 * unset.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Template
{
    /// <summary>
    /// Grid settings of a template session.
    /// </summary>
    public class SessionTemplateGrid
    {
        public int? GridTypeId { get; set; }
        public int? TiebreakId { get; set; }
        public bool SplitGridByClass { get; set; }
        public string[] GroupNames { get; set; }
        public bool Reverse { get; set; }
        /// <summary>
        /// ReverseTop is a plain int, so it reads 0 when not set, whatever Reverse holds.
        /// </summary>
        public int ReverseTop { get; set; }
        public int? SelectNthDriver { get; set; }
        public int? SelectNthOffset { get; set; }
        public GridOption GridOption { get; set; }
    }
}
