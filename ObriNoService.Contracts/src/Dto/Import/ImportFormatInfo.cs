/*
 * Pairs a class group format with a template id and name.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public class ImportFormatInfo
    {
        public ClassGroupFormatInfo Format { get; set; }
		public int TemplateId { get; set; }
		public string TemplateName { get; set; }
	}
}
