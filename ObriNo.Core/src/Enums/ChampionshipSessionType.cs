namespace ObriNo.Core.Enums
{
    /// <summary>
    /// Kind of a championship session, as a template names it by number.
    /// </summary>
    public enum ChampionshipSessionType
    {
        None = 0
    }
}
