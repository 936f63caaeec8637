/*
 * Heat settings: heats per driver, grid limit, heat points id and shared session settings.
 */
namespace ObriNoService.Contracts.Dto.Import
{
    public class GrandPrixHeatSettings
    {
        public int HeatsPerDriver { get; set; }
		public int MaxOnGrid { get; set; }
		public int HeatPointsId { get; set; }
		public SessionSettingsInfo Settings { get; set; }
	}
}
