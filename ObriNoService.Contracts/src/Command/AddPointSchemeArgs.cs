/*
 * Request for creating a point scheme from a type, a name, two flags and score strings; the nested
 * Response answers with the new scheme's id.
 */
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddPointSchemeArgs : CommandArgsBase<AddPointSchemeArgs.Response>
    {
        public static readonly string Command = "ADDPTSSCHM";

        public PointSchemeTypeInfo PointSchemeType { get; set; }

        public string PointSchemeName { get; set; }

        public bool Archived { get; set; }

        public bool MembersOnly { get; set; }

        /// <summary>
        /// These three and Scores are held as strings rather than numbers, and this type does no
        /// parsing of them.
        /// </summary>
        public string ExcludedScore { get; set; }
        public string DnsScore { get; set; }
        public string DnfScore { get; set; }

        public string[] Scores { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
            /// <summary>
            /// Nullable, so a reply can leave the id unset.
            /// </summary>
            public int? PointSchemeId { get; set; }
        }
    }
}
