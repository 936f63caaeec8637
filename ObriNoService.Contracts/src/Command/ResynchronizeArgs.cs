namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Asks the timing service to send the current state again (the active session) before it
    /// replies.
    /// </summary>
    public class ResynchronizeArgs : CommandArgsBase<ResynchronizeArgs.Response>
    {
        public static readonly string Command = "RESYNC";

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
