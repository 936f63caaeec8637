namespace ObriNoService.Contracts.Dto.Import
{
    /// <summary>
    /// Duration text and print counts for the sessions of one stage.
    /// </summary>
    public class SessionSettingsInfo
    {
        public string Duration { get; set; }
        /// <summary>
        /// This lower-case "p" is the member name callers use.
        /// </summary>
        public int ResultSheetsToprint { get; set; }
        public int GridSheetsToPrint { get; set; }
        public int CompetitorResultsToPrint { get; set; }
    }
}
