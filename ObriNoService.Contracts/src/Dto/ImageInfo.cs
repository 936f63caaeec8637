namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A stored report or signature image.
    /// </summary>
    public class ImageInfo
    {
    }
}
