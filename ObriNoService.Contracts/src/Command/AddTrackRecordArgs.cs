/*
 * Request to add a lap record for a track, race class and sub-class, together with when it was
 * set, the lap time and who set it; the nested Response returns the stored record.
 */
using System;
using ObriNo.Core.Model;
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddTrackRecordArgs : CommandArgsBase<AddTrackRecordArgs.Response>
    {
        public static readonly string Command = "ADDTRKRCD";

        public int TrackId { get; set; }

        public int RaceClassId { get; set; }

        public string SubClass { get; set; }

        public DateTime WhenSet { get; set; }

        public TimeStamp LapTime { get; set; }

        public string SetBy { get; set; }


        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public TrackRecordInfo NewRecord { get; set; }
        }
    }
}
