namespace ObriNoService.Contracts.Dto
{
    /// <summary>
    /// A race class in the timing service's class list; IsChampClass marks classes that run
    /// championships.
    /// </summary>
    public class RaceClassInfo
    {
        public int RaceClassId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public bool IsChampClass { get; set; }
        public SubClassInfo[] SubClasses { get; set; }
    }
}
