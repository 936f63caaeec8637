/*
 * Plain settings bag that TemplateParser fills from a template's JSON and CreateEventArgs carries
 * as its Template; scalar fields cover the event as a whole, while the arrays list the groups,
 * sessions and merges to create.
 */
using System;
using ObriNo.Core.Enums;

namespace ObriNoService.Contracts.Dto.Template
{
    /// <summary>
    /// Event creation settings parsed from a template by TemplateParser.ParseTemplate.
    /// </summary>
    public class EventTemplateArgs
    {
        public int TemplateId { get; set; }
        public string TemplateName { get; set; }
        public string EventName { get; set; }
        public DateTime EventDate { get; set; }
        public DateTime StartTime { get; set; }
        public int PromoterId { get; set; }
        /// <summary>
        /// Lists several classes and championships by id, unlike the single TrackId below.
        /// </summary>
        public int[] RaceClassIds { get; set; }
        public int[] ChampionshipIds { get; set; }
        /// <summary>
        /// Nullable: null leaves the round unset, unlike the non-nullable ints here, which default
        /// to 0.
        /// </summary>
        public int? ChampRound { get; set; }
        public int TrackId { get; set; }
        public KartAssignmentType KartAssignmentType { get; set; }
        public bool RetainKartAcrossSessions { get; set; }
        public NumberDisplayMode NumberDisplayMode { get; set; }
        public bool UseTransponderMap { get; set; }
        public bool AllocateKartNumbers { get; set; }
        public int NumberOfCompetitors { get; set; }
        public string CompetitorPrefix { get; set; }
        public bool ImportCompetitors { get; set; }
        public bool PublishResults { get; set; }
        public string ResultCodePrefix { get; set; }
        public bool ShowGridWizard { get; set; }
        public bool Interleave { get; set; }
        public GridGenerationOptions[] GenerateGridsForGroups { get; set; }
        public CompetitorGroupTemplateInfo[] CompetitorGroups { get; set; }
        /// <summary>
        /// Nullable enum, so a template can leave group assignment unset rather than falling back
        /// to the enum's zero value.
        /// </summary>
        public CompetitorGroupAssignment? GroupAssignment { get; set; }
        public SessionTemplateInfo[] Sessions { get; set; }
        public MergeTemplateInfo[] Merges { get; set; }
    }
}
