namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// Order in which penalties are applied; None is 0, the default when not set.
    /// </summary>
    public enum ApplyPenaltiesIn
    {
        None = 0
    }
}
