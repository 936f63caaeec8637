/*
 * A selectable resource with a string id, a name and a selection flag.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public class ResourceInfo
    {
        public string Id { get; set; }
		public string Name { get; set; }
		public bool Selected { get; set; }
	}
}
