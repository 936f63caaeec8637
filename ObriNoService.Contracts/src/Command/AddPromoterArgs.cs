/*
 * Request for creating a promoter with its contact details, report branding, result-site and
 * import settings, and defaults for classification, karts, penalties, grids and printing. Every
 * property is a plain settable value, and this type checks none of them. The enum-typed settings
 * use types from ObriNo.Core.Enums, while PlacePenaltyMode comes from the contract DTOs. The
 * nested Response returns the new promoter's id together with a PromoterInfo.
 */
using ObriNo.Core.Enums;
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddPromoterArgs : CommandArgsBase<AddPromoterArgs.Response>
    {
        public static readonly string Command = "ADDPRMTR";

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public string WebsiteAddress { get; set; }

        public string Email { get; set; }

        public string PhoneNumber { get; set; }

        public string ImageUrl { get; set; }

        public string FooterImageUrl { get; set; }

        /// <summary>
        /// Nullable, so a header height can be left unset rather than given as zero.
        /// </summary>
        public double? ReportHeaderHeight { get; set; }

        public string LiveTimingAddress { get; set; }

        /// <summary>
        /// Nullable, so no result site id need be given.
        /// </summary>
        public int? ResultSiteId { get; set; }

        public string ResultSiteUrl { get; set; }

        public string ResultApiToken { get; set; }

        public string PublicResultUrlRoot { get; set; }

        public string CompetitorResultReportText { get; set; }

        public string CompetitorResultReportImage { get; set; }

        public EventSource EventSource { get; set; }

        public string ImportUrl { get; set; }

        public string ImportToken { get; set; }

        public string ImportKey { get; set; }

        /// <summary>
        /// Both offsets are plain ints with no range check in this type.
        /// </summary>
        public int SearchStartOffset { get; set; }

        public int SearchEndOffset { get; set; }

        public bool FirstHeatInEntryOrder { get; set; }

        public bool RaceNumebrsForQual { get; set; }

        public ClassificationOption ClassificationOption { get; set; }

        /// <summary>
        /// ClassificationLaps and ClassificationPercentage sit beside ClassificationOption, but
        /// this type does not tie either one to the chosen option.
        /// </summary>
        public int ClassificationLaps { get; set; }

        public double ClassificationPercentage { get; set; }

        public bool AutoConfirmResults { get; set; }

        public KartAssignmentType KartAssignmentType { get; set; }

        public NumberDisplayMode NumberDisplayMode { get; set; }

        public ApplyPenaltiesIn PenaltyApplicationOrder { get; set; }

        public GridReportFormat DefaultGridReportFormat { get; set; }

        public int NumberOfRecordsToPrint { get; set; }

        public PlacePenaltyModeInfo PlacePenaltyMode { get; set; }

        public bool DisableReportScaling { get; set; }
        
        public bool AutoHoldResult { get; set; }
        
        public bool ShowNationality { get; set; }
        
        public string[] SelectedResources { get; set; }
        
        public bool LateEntriesOnBackOfGrid { get; set; }
        
        public PaperSize PaperSize { get; set; }
        
        public bool PublishScheduledStartTimes { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
            /// <summary>
            /// A plain int rather than a nullable one as in some other replies, so an unset id
            /// reads as zero.
            /// </summary>
            public int PromoterId { get; set; }

            public PromoterInfo Promoter { get; set; }
        }
    }
}
