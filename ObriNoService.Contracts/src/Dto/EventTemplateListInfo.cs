namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A saved event template; TemplateParameters is the template's JSON text, read by
    /// TemplateParser.
    /// </summary>
    public class EventTemplateListInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string TemplateParameters { get; set; }
    }
}
