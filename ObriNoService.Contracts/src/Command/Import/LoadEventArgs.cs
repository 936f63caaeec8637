using System;
using ObriNoService.Contracts.Dto.Import;

namespace ObriNoService.Contracts.Command.Import
{
    /// <summary>
    /// Loads an external booking for a promoter; the returned event carries the ImportId under
    /// which the import is cached.
    /// </summary>
    public class LoadEventArgs : CommandArgsBase<LoadEventArgs.Response>
    {
        public static readonly string Command = "IMPLOAD";

        public int PromoterId { get; set; }

        public string BookingId { get; set; }

        public DateTime EventDate { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public ImportEventDetailsInfo Event { get; set; }
        }
    }
}
