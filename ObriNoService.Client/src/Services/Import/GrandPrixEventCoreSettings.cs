/*
 * Plain mutable holder of public auto-properties with no validation, so any value, including zero
 * counts or a null duration, passes through unchanged. Only EventName (empty string) and
 * HeatDuration have starting values; every other property starts at its type's default, such as 0,
 * DateTime.MinValue or null.
 */
using System;
using ObriNo.Core.Enums;
using ObriNo.Core.Model;

namespace ObriNoService.Client.Services.Import
{
    /// <summary>
    /// The values a Grand Prix event is created from: event, practice, heat and final settings.
    /// </summary>
    public class GrandPrixEventCoreSettings
    {
        public string EventName { get; set; } = "";
        /// <summary>
        /// Date and time of day are held apart here, while CreateGrandPrix takes a single start
        /// DateTime.
        /// </summary>
        public DateTime EventDate { get; set; }
        public TimeSpan EventStartTime { get; set; }
        public int SelectedTrackId { get; set; }
        public int SelectedClassId { get; set; }
        public int NumberOfDrivers { get; set; }
        public KartAssignmentType SelectedKartAssignment { get; set; }
        public bool UseSameKartForWholeEvent { get; set; }
        public NumberDisplayMode SelectedNumberDisplayOption { get; set; }
        public bool UseTxMap { get; set; }
        public bool PublishResults { get; set; }
        /// <summary>
        /// Both may stay null, matching CreateGrandPrix's nullable externalEventBookingId and
        /// importId parameters.
        /// </summary>
        public string? ExternalEventBookingId { get; set; }
        public Guid? EventImportId { get; set; }

        public int MaxPerPractice { get; set; }
        /// <summary>
        /// Unlike HeatDuration, this one has no starting value and is null until set.
        /// </summary>
        public SessionDuration? PracticeDuration { get; set; }

        public int HeatsPerDriver { get; set; }
        public int MaxPerHeat { get; set; }
        public int SelectedHeatPointsId { get; set; }

        /// <summary>
        /// Starts at the "5m" that a template's heats fall back to, since CreateEvent always
        /// reads it.
        /// </summary>
        public SessionDuration HeatDuration { get; set; } = SessionDuration.FromText("5m");

        public int NumHeatResults { get; set; }
        public int NumHeatCompetitorResults { get; set; }
        public int NumHeatGrids { get; set; }

        /// <summary>
        /// Quarter finals, semi finals and finals each carry a count, a maximum per session and a
        /// nullable duration.
        /// </summary>
        public int NumberOfQuarterFinals { get; set; }
        public int MaxPerQuarterFinal { get; set; }
        public SessionDuration? QuarterFinalDuration { get; set; }
        public int NumberOfSemiFinals { get; set; }
        public int MaxPerSemiFinal { get; set; }
        public SessionDuration? SemiFinalDuration { get; set; }
        public int NumberOfFinals { get; set; }
        public int MaxPerFinal { get; set; }
        public SessionDuration? FinalDuration { get; set; }
        public GrandPrixGridCalculationType FinalGridCalculationType { get; set; }
        public int NumFinalResults { get; set; }
        public int NumFinalCompetitorResults { get; set; }
        public int NumFinalGrids { get; set; }
    }
}
