namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A point scheme in the point-scheme list.
    /// </summary>
    public class PointSchemeInfo
    {
        public int PointSchemeId { get; set; }
    }
}
