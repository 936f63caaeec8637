namespace ObriNoService.Contracts.Dto.Template
{
    /// <summary>
    /// A competitor group named by a template.
    /// </summary>
    public class CompetitorGroupTemplateInfo
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int? MinCompetitorThreshold { get; set; }
    }
}
