/*
 * Request naming a session and the lap passings, by long id, that the command acts on; the reply
 * holds only common status fields.
 */
namespace ObriNoService.Contracts.Command
{
    public class AllowLapTimesArgs : CommandArgsBase<AllowLapTimesArgs.Response>
    {
        public static readonly string Command = "ALWLT";

        public int SessionId { get; set; }

        public long[] LapPassingIds { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
