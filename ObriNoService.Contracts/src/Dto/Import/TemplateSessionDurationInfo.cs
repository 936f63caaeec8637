namespace ObriNoService.Contracts.Dto.Import
{
    /// <summary>
    /// A session duration taken from a template for a class group.
    /// </summary>
    public class TemplateSessionDurationInfo
    {
    }
}
