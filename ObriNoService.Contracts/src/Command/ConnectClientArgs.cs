namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// First request on a new connection: names the client to the timing service.
    /// </summary>
    public class ConnectClientArgs : CommandArgsBase<ConnectClientArgs.Response>
    {
        public static readonly string Command = "CONNECT";

        public string ClientName { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
