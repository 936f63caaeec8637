using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A promoter in the promoter list; one promoter is flagged as the default.
    /// </summary>
    public class PromoterListInfo
    {
        public int PromoterId { get; set; }
        public bool IsDefault { get; set; }
        public KartAssignmentType DefaultKartAssignmentType { get; set; }
    }
}
