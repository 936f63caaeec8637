namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// How competitors are classified; None is 0, the default when not set.
    /// </summary>
    public enum ClassificationOption
    {
        None = 0
    }
}
