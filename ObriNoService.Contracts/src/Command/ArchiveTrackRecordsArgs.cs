/*
 * Request to archive track records for a track and race class, with a sub-class, a flag for
 * matching it, and an archive date; the reply holds only status fields.
 */
using System;

namespace ObriNoService.Contracts.Command
{
    public class ArchiveTrackRecordsArgs : CommandArgsBase<ArchiveTrackRecordsArgs.Response>
    {
        public static readonly string Command = "ACHVTRKRCD";

        public int TrackId { get; set; }

        public int RaceClassId { get; set; }

        public string SubClass { get; set; }

        public bool MatchSubClass { get; set; }

        public DateTime ArchiveDate { get; set; }

        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;
        }
    }
}
