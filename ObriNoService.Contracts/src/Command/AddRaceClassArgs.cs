/*
 * Request for creating a race class from a code, name, sub-classes, flags, timing precision,
 * penalty scheme and number colours; the nested Response returns the new class id.
 */
using ObriNo.Core.Model;
using ObriNoService.Contracts.Dto;

namespace ObriNoService.Contracts.Command
{
    public class AddRaceClassArgs : CommandArgsBase<AddRaceClassArgs.Response>
    {
        public static readonly string Command = "ADDCLS";

        public string Code { get; set; }

        public string Name { get; set; }

        public SubClassInfo[] SubClasses { get; set; }

        public bool AllowSubClassLapRecords { get; set; }

        public bool IsArchived { get; set; }

        public bool IsChampClass { get; set; }

        public bool AllowPersonalTransponders { get; set; }

        public bool IsMsaClass { get; set; }

        public bool IsOwnerDriver { get; set; }

        /// <summary>
        /// Uses the nested TimeStamp.Precision type from ObriNo.Core.Model.
        /// </summary>
        public TimeStamp.Precision Precision { get; set; }

        /// <summary>
        /// A plain int, not nullable, so an unset value reads as zero.
        /// </summary>
        public int PenaltySchemeId { get; set; }

        /// <summary>
        /// Colours are held as strings, with separate background and foreground values for normal
        /// and novice numbers.
        /// </summary>
        public string NumberBgColour { get; set; }
        public string NumberFgColour { get; set; }

        public string NoviceNumberBgColour { get; set; }
        public string NoviceNumberFgColour { get; set; }


        public class Response : CommandResponseBase
        {
            public override string CommandId => Command;

            public int RaceClassId { get; set; }        
        }
    }
}
