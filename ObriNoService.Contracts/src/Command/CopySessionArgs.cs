/*
 * Request to copy a session within an event under a new name, start time and duration string, with
 * flags for copying competitors and kart assignment; the reply returns the new session id.
 */
namespace ObriNoService.Contracts.Command
{
    public class CopySessionArgs : CommandArgsBase<CopySessionArgs.Response>
    {
        public static readonly string Command = "COPYSES";

        public int EventId { get; set; }

        public int IdOfSessionToCopy { get; set; }

        public string SessionName { get; set; }

        public System.DateTime StartTime { get; set; }

        public string Duration { get; set; }

        public bool CopyCopmetitors { get; set; }

        public bool CopyKartAssignment { get; set; }
        
        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int NewSessionId { get; set; }
        }
    }
}
