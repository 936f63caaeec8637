namespace ObriNoService.Contracts.Dto.Import
{
    /// <summary>
    /// One tiebreak of the merge defaults.
    /// </summary>
    public class MergeTiebreakSettingInfo
    {
    }
}
