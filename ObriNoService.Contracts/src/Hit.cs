namespace ObriNoService.Contracts
{
    /// <summary>
    /// One generated passing: the transponder and its time code.
    /// </summary>
    public class Hit
    {
        public Hit(int transponder, int timestamp)
        {
            Transponder = transponder;
            Timestamp = timestamp;
        }

        public int Transponder { get; }

        public int Timestamp { get; }
    }
}
