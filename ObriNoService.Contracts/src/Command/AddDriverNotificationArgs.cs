/*
 * Request data for one competitor notice; the nested Response reports the same Command code as its
 * CommandId, tying each reply to this request type.
 */
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Sends a notification to one competitor of a session.
    /// </summary>
    public class AddDriverNotificationArgs : CommandArgsBase<AddDriverNotificationArgs.Response>
    {
        public static readonly string Command = "ADDDRVNOT";

        public int SessionId { get; set; }

        /// <summary>
        /// Both an id and a display number are carried for the competitor.
        /// </summary>
        public int RaceCompetitorId { get; set; }

        public string CompetitorNumber { get; set; }

        public string NotificationMessage { get; set; }

        public DriverNotificationType NotificationType { get; set; }

        public bool IsCancelled { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
