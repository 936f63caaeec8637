namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// How transponders are allocated; None is 0, the default when not set.
    /// </summary>
    public enum AllocationTypeInfo
    {
        None = 0
    }
}
