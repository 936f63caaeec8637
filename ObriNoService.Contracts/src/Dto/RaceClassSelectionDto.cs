namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A race class chosen to be added to an event.
    /// </summary>
    public class RaceClassSelectionDto
    {
    }
}
