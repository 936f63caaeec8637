/*
 * Session-wide counterpart of AddDriverNotificationArgs: it carries no competitor or message, only
 * the session and the type, and its Response echoes the Command code as CommandId.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Shows a flag to the whole session.
    /// </summary>
    public class AddNotificationFlagArgs : CommandArgsBase<AddNotificationFlagArgs.Response>
    {
        public static readonly string Command = "ADDNOTFLAG";

        public int SessionId { get; set; }

        public DriverNotificationType NotificationType { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
