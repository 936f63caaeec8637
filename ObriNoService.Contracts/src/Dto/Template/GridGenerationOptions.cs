namespace ObriNoService.Contracts.Dto.Template
{
    /// <summary>
    /// Grid generation settings for one competitor group.
    /// </summary>
    public class GridGenerationOptions
    {
        public string GroupName { get; set; }
        public int HeatsPerDriver { get; set; }
        public int MaxOnGrid { get; set; }
        public bool KeepGroupsTogether { get; set; }
    }
}
