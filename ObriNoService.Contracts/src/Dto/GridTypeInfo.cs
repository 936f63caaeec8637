namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A grid type that can be chosen for a grid.
    /// </summary>
    public class GridTypeInfo
    {
    }
}
