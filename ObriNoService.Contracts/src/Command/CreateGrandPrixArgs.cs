/*
 * Request to build a Grand Prix in one call: event-wide settings sit as flat fields, while the
 * practice, heat and final stages each get their own settings object; the Response's CommandId
 * echoes CRTGP.
 */
using System;
using ObriNo.Core.Enums;
using ObriNoService.Contracts.Dto.Import;

namespace ObriNoService.Contracts.Command
{
    /// <summary>
    /// Creates a Grand Prix event with its practice, heat and final stages; the response returns
    /// the new event's id.
    /// </summary>
    public class CreateGrandPrixArgs : CommandArgsBase<CreateGrandPrixArgs.Response>
    {
        public static readonly string Command = "CRTGP";

        public string EventName { get; set; }
        public DateTime EventStart { get; set; }
        public int TrackId { get; set; }
        public int RaceClassId { get; set; }
        public int NumberOfDrivers { get; set; }
        public KartAssignmentType KartAssignmentType { get; set; }
        public bool UseSameKartForWholeEvent { get; set; }
        public NumberDisplayMode NumberDisplayMode { get; set; }
        public bool UseTxMap { get; set; }
        public GrandPrixPracticeSettings Practice { get; set; }
        public GrandPrixHeatSettings Heats { get; set; }
        public GrandPrixFinalSettings Finals { get; set; }
        public string ExternalEventBookingId { get; set; }
        /// <summary>
        /// Nullable, so an event not built from an earlier import can leave it unset; a set value
        /// refers to an import cached under the ImportId that LoadEventArgs returns.
        /// </summary>
        public Guid? ImportId { get; set; }
        public bool PublishResults { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int NewEventId { get; set; }
        }
    }
}
