using ObriNoService.Contracts.Dto.Import;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Creates an event from parsed template args, optionally from an imported booking; the
    /// response returns the new event's id.
    /// </summary>
    public class CreateEventArgs : CommandArgsBase<CreateEventArgs.Response>
    {
        public static readonly string Command = "CRTEVT";

        public string EventName { get; set; }

        public Dto.Template.EventTemplateArgs Template { get; set; }

        public ImportEventDetailsInfo Booking { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int NewEventId { get; set; }
        }
    }
}
