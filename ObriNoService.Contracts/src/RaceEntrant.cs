namespace ObriNoService.Contracts
{
    /// <summary>
    /// An entrant of a generated race: its transponder, class and car number.
    /// </summary>
    public class RaceEntrant
    {
        public int Transponder { get; set; }

        public string ClassCode { get; set; }

        public string Number { get; set; }
    }
}
