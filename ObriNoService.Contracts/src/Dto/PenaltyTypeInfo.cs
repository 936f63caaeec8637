namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// Kind of a penalty, which decides how its value is read; None is 0, the default when not set.
    /// </summary>
    public enum PenaltyTypeInfo
    {
        None = 0
    }
}
