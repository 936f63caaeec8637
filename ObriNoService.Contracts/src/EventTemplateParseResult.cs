using System;
using System.Linq;
using ObriNo.Core.Enums;
using ObriNo.Core.Extensions;
using ObriNoService.Contracts.Dto.Template;

namespace ObriNoService.Contracts
{
    /// <summary>
    /// Parsed event template        
    /// </summary>
    public class EventTemplateParseResult
    {
        /// <summary>
        /// Starts with an empty argument set, so TemplateArgs is never null and callers can fill it
        /// in without checking.
        /// </summary>
        public EventTemplateParseResult()
        {
            // The getter has no setter, so this instance is the only one the result ever carries;
            // the parser writes into it instead of replacing it.
            TemplateArgs = new Dto.Template.EventTemplateArgs();
        }

        /// <summary>
        /// Gets the template arguements
        /// </summary>
        public Dto.Template.EventTemplateArgs TemplateArgs { get; }

        /// <summary>
        /// Template Id
        /// </summary>
        /// <value>The identifier.</value>
        public int TemplateId { get; set; }

        /// <summary>
        /// Template name
        /// </summary>
        /// <value>The name.</value>
        public string TemplateName { get; set; }

        /// <summary>
        /// Gets or sets a flag informing whether to import drivers
        /// </summary>
        /// <value>The import drivers.</value>
        public bool ImportDrivers { get; set; }        

        /// <summary>
        /// Gets or sets a flag determining whether to create a championship event
        /// </summary>
        /// <value><c>true</c> if is champ event; otherwise, <c>false</c>.</value>
        public bool IsChampEvent { get; set; }

        /// <summary>
        /// Gets or sets a flag determining whether to create karts
        /// </summary>
        /// <value><c>true</c> if create karts; otherwise, <c>false</c>.</value>
        public bool CreateKarts { get; set; }        
    }

    /// <summary>
    /// Shape of the stored template after it is deserialized with camel-case names. Nullable
    /// members let the parser tell a missing value apart from an explicit false or zero and then
    /// apply its own default. Members typed as object accept either a single value or a JSON array,
    /// and the parser normalises both forms.
    /// </summary>
    public class EventTemplateArgs
    {
        /// <summary>
        /// Gets or sets a flag determining whether to import drivers
        /// </summary>
        /// <value>The import drivers.</value>
        public bool? ImportDrivers { get; set; }

        /// <summary>
        /// Gets or sets a flag determining whether to create a championship event
        /// </summary>
        /// <value><c>true</c> if is champ event; otherwise, <c>false</c>.</value>
        public bool ChampEvent { get; set; }

        /// <summary>
        /// Gets or sets a flag determining whether to create karts
        /// </summary>
        /// <value><c>true</c> if create karts; otherwise, <c>false</c>.</value>
        public bool CreateKarts { get; set; }
                
        /// <summary>
        /// Gets or sets the event name
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets or sets the promoter id
        /// </summary>
        public int? PromoterId { get; set; }

        /// <summary>
        /// Gets or sets a single race class id
        /// </summary>
        public int? ClassId { get; set; }

        /// <summary>
        /// Get or set the race class id(s)
        /// </summary>
        public object ClassIds { get; set; }
      
        /// <summary>
        /// Gets or sets the championship ids
        /// </summary>
        public object ChampionshipIds { get; set; }

        /// <summary>
        /// Gets or sets track Id
        /// </summary>
        public int? TrackId { get; set; }

        /// <summary>
        /// Gets or sets kart assignment type
        /// </summary>
        public KartAssignmentType? KartAssignment { get; set; }
        
        /// <summary>
        /// Gets or sets flag for using the same kart across all sessions
        /// </summary>
        public bool? UseSameKart { get; set; }

        /// <summary>
        /// Gets or sets how the numbers will be displayed
        /// </summary>
        public NumberDisplayMode? NumberDisplayMode { get; set; }

        /// <summary>
        /// Gets or sets flag whether to use transponder map
        /// </summary>
        public bool? UseTxMap { get; set; }

        /// <summary>
        /// Gets or sets whether kart numbers will be allocated across all classes
        /// </summary>
        public bool? AllocateKartNumbers { get; set; }

        /// <summary>
        /// Gets or sets the number of drivers
        /// </summary>
        public int NumberOfDrivers { get; set; }

        /// <summary>
        /// Gets or sets the competitor name prefix
        /// </summary>
        public string CompetitorPrefix { get; set; }
              
        /// <summary>
        /// Gets or sets flag determining whether to make results public immediately
        /// </summary>
        /// <value><c>true</c> if publish; otherwise, <c>false</c>.</value>
        public bool Publish { get; set; }

        /// <summary>
        /// Gets or sets a result code prefix
        /// </summary>
        /// <value>The result code prefix.</value>
        public string ResultCodePrefix { get; set; }

        /// <summary>
        /// Gets or sets flag whether to show the grid wizard
        /// </summary>
        public bool ShowGridWizard { get; set; }    

        /// <summary>
        /// Gets or sets interleaved results according to grid
        /// </summary>
        /// <value><c>true</c> if interleave; otherwise, <c>false</c>.</value>
        public bool Interleave { get; set; }

        /// <summary>
        /// Gets or sets the competitor groups
        /// </summary>
        public EventTemplateCompetitorGroup[] CompetitorGroups { get; set; }

        /// <summary>
        /// Gets or sets the group assignment
        /// </summary>
        public CompetitorGroupAssignment? GroupAssignment { get; set; }

        /// <summary>
        /// Gets or sets grid settings for each competitor group
        /// </summary>
        public object GridSettings { get; set; }

        /// <summary>
        /// Gets or sets session info
        /// </summary>
        public EventTemplateSessions[] Sessions { get; set; }

        /// <summary>
        /// Gets or sets merge info
        /// </summary>
        public EventTemplateMerges[] Merges { get; set; }

        /// <summary>
        /// Gets or sets number of groups to allocate competitors to
        /// </summary>
        public int NumberOfGroups { get; set; }

        /// <summary>
        /// Read from the template, but ParseTemplate never copies it into the result.
        /// </summary>
        public bool? Practice { get; set; }
    }


    /// <summary>
    /// Competitor groups info in an event template
    /// </summary>
    public class EventTemplateCompetitorGroup
    {
        /// <summary>
        /// Gets or sets the code
        /// </summary>
        public string Code { get; set; }


        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the min competitor threshold
        /// </summary>
        public int? MinCompetitorThreshold { get; set; }
    }


    /// <summary>
    /// Grid settings in an event template
    /// </summary>
    public class EventTemplateGridSettings
    {
        /// <summary>
        /// Gets or sets the group name
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets the number of heats per driver
        /// </summary>
        public int HeatsPerDriver { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of competitors on the grid
        /// </summary>
        public int MaxOnGrid { get; set; }

        /// <summary>
        /// Gets or sets the generated grid for a group to be mapped to a specific group as well 
        /// </summary>
        public bool KeepGroupsTogether { get; set; }
    }


    /// <summary>
    /// Session configuration in an event template
    /// </summary>
    public class EventTemplateSessions
    {
        /// <summary>
        /// Session name
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the session type id
        /// </summary>
        /// <value>The type of the session.</value>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the session duration
        /// </summary>
        /// <value>The duration.</value>
        public string Duration { get; set; }

        /// <summary>
        /// Gets or sets number of result copies i.e. number of sessions
        /// </summary>
        /// <value>The results.</value>
        public int Results { get; set; }

        /// <summary>
        /// Gets or sets number of grid copies
        /// </summary>
        /// <value>The grids.</value>
        public int Grids { get; set; }

        /// <summary>
        /// Gets or sets number of competitor result copies
        /// </summary>
        /// <value>The competitor results.</value>
        public int CompetitorResults { get; set; }

        /// <summary>
        /// Gets or sets flag to split grids by point schemes
        /// </summary>
        public bool SplitPointsByClass { get; set; }

        /// <summary>
        /// Gets or sets flag to split grid points by classes
        /// </summary>
        /// <value><c>true</c> if split grid points by class; otherwise, <c>false</c>.</value>
        public bool SplitGridPointsByClass { get; set; }

        /// <summary>
        /// Gets or sets flag to separate results by classes
        /// </summary>
        public bool SeparateResultsByClass { get; set; }
                
        /// <summary>
        /// Gets or sets the sequence the sesison will appear in 
        /// </summary>
        /// <value>The sequence.</value>
        public float? Sequence { get; set; }

        /// <summary>
        /// Gets or sets whether session is a repecharge session and which session it will qualifiy from
        /// </summary>                
        public string Repecharge { get; set; }

        /// <summary>
        /// Gets or sets the number of drivers to promote if session is a promotion
        /// </summary>                
        public int? Promote { get; set; }


        /// <summary>
        /// Gets or sets the auto qualifiers session, restricts grid to drivers with a result in the finishing
        /// order in the speficied session, only applies to LCQ and Final session types        
        /// </summary>                
        public double? AutoQualifiers { get; set; }

        /// <summary>
        /// Gets or sets the number of heats to skip before running, only applies to LCQ and Final session types
        /// </summary>                
        public int? Skip { get; set; }

        /// <summary>
        /// Sessions with the same key are generated on the same grid, this overrides the grids generated
        /// for and seeded off the same source sessions
        /// </summary>                
        public string Key { get; set; }
        

        /// <summary>
        /// Session group, this is used to group sessions so only drivers from the same
        /// source session group as the session is seeded with will be allocated to the grid
        /// </summary>                        
        public string Group { get; set; }



        /// <summary>
        /// Gets or sets the points scheme id(s) to use in the session
        /// </summary>                        
        public object PointsSchemeId { get; set; }

        /// <summary>
        /// Gets or sets the championship points scheme id(s) to for a championship session
        /// </summary>                        
        public object ChampPointsId { get; set; }

        /// <summary>
        /// Gets or sets the championship session type
        /// </summary>                        
        public ChampionshipSessionType? ChampSessionTypeId { get; set; }

        /// <summary>
        /// Gets or sets the grid template settings
        /// </summary>                        
        public EventTemplateSessionGrid Grid { get; set; }

        /// <summary>
        /// Gets or sets flag whether to use all competitors or just those non driver, kart or transponder assignments
        /// </summary>
        public bool? AllCompetitors { get; set; }

        /// <summary>
        /// Gets or sets flag to auto assign transponders if options are AllCompetitors or Grid is included
        /// </summary>
        public bool? AutoAssignTx { get; set; }

        /// <summary>
        /// Gets or sets competitor group code
        /// </summary>        
        public string CompetitorGroupCode { get; set; }

        /// <summary>
        /// Gets or sets min competitor groups
        /// </summary>        
        public int? MinGroups { get; set; }

        /// <summary>
        /// Gets or sets session number from which to configure grids for heat generation
        /// </summary>        
        public int? HeatGridNumber { get; set; }

        /// <summary>
        /// Adjust start time a number of minutes from normal, if the start time is before the event start time it will be use an overall start time
        /// </summary>
        public int? Offset { get; set; }

        /// <summary>
        /// Adjust start session by day, relative to event start time, does not apply to overall session start
        /// </summary>
        public int? DayOffset { get; set; }

        /// <summary>
        /// Gets or sets flag whether to sync grid with another session, this will apply to back up and non time keeping sessions
        /// as those sessions have a timed session fed by grids/heats from these sessions
        /// </summary>
        public string SyncGrid { get; set; }

        /// <summary>
        /// Gets or sets flag whether to sync kart assignments with another session
        /// </summary>        
        public string SyncKarts { get; set; }

        /// <summary>
        /// Gets or sets track Id
        /// </summary>
        /// <value>The identifier.</value>
        public int? TrackId { get; set; }

        /// <summary>
        /// Gets or sets min number of completitors a grid needs to run below 
        /// which it gets combined with previous/next grid
        /// </summary>        
        public int? MinCompetitorsThreshold { get; set; }

        /// <summary>
        /// Gets or sets whether to hide transponders that are not assigned to competitors
        /// </summary>        
        public bool HideUnknownTxp { get; set; }
    }


    /// <summary>
    /// Grid settings for a template session
    /// </summary>
    public class EventTemplateSessionGrid
    {
        /// <summary>
        /// Gets or sets the grid type
        /// </summary>        
        public int? Type { get; set; }

        /// <summary>
        /// Gets or sets the grid tiebreak for drivers
        /// </summary>                
        public int? Tiebreak { get; set; }

        /// <summary>
        /// Gets or sets flag to split grid by class
        /// </summary>        
        public bool SplitGridByClass { get; set; }

        /// <summary>
        /// Gets or sets group name(s), array or string of names
        /// </summary>
        public object GroupName { get; set; }

        /// <summary>
        /// Gets or sets flag to reverse grid
        /// </summary>        
        public bool? Reverse { get; set; }

        /// <summary>
        /// Gets or sets whether to reverse only the top Nth drivers
        /// </summary>
        public int? ReverseTop { get; set; }

        /// <summary>
        /// Gets or sets whether to select every Nth driver
        /// </summary>
        public int? SelectNthDrivers { get; set; }


        /// <summary>
        /// Gets or sets the offset when selecting every Nth driver
        /// </summary>
        public int? SelectNthOffset { get; set; }


        /// <summary>
        /// Gets or sets a list of competitor groups to merge for generating grid
        /// </summary>
        public object MergeGroups { get; set; }


        /// <summary>
        /// Gets or sets the grid option
        /// </summary>
        public int? GridOption { get; set; }
    }


    /// <summary>
    /// Merges for an event template
    /// </summary>
    public class EventTemplateMerges
    {
        /// <summary>
        /// Gets or sets the merge name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets what events the merge should be applied to
        /// </summary>
        public MergeGrouping MergeOn { get; set; }

        /// <summary>
        /// Gets or sets the merge option
        /// </summary>
        public MergeOptions Option { get; set; }

        /// <summary>
        /// Gets or sets the merge type
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Gets or sets the number of scores to count
        /// </summary>
        public int ScoresToCount { get; set; }

        /// <summary>
        /// Gets or sets whether to split results by sub class
        /// </summary>
        public bool SplitBySubClass { get; set; }

        /// <summary>
        /// Gets or sets whether to split merge result by class
        /// </summary>
        public bool SplitByClass { get; set; }

        /// <summary>
        /// Gets or sets the number of groups to split drivers into
        /// </summary>
        public int? NumberOfGroups { get; set; }

        /// <summary>
        /// Gets or sets the tiebreak for a merge result
        /// </summary>
        public int? Tiebreak { get; set; }


        /// <summary>
        /// Gets or sets the tiebreaks to use on a merge
        /// </summary>
        public EventTemplateMergeTiebreak[] Tiebreaks { get; set; }

        /// <summary>
        /// Gets or sets the site group(s) to include in the merge
        /// </summary>
        public string[] Group { get; set; }

        /// <summary>
        /// Gets or sets the points scheme Id to use
        /// </summary>
        public int? PointsSchemeId { get; set; }


        /// <summary>
        /// Gets or sets the points scheme Id to use for championship event
        /// </summary>
        public object ChampPointsId { get; set; }

        /// <summary>
        /// Gets or sets the session type code(s) to use for championship event
        /// </summary>
        public string ChampTypeCode { get; set; }

        /// <summary>
        /// Gets or sets the merge breakdown option
        /// </summary>        
        public MergeBreakdownOption BreakdownOption { get; set; }

        /// <summary>
        /// Gets or sets whether to publish a merge result as a leaderboard
        /// </summary>
        public bool PublishLeaderboard { get; set; }
    }


    /// <summary>
    /// Tiebreak for a merge template
    /// </summary>
    public class EventTemplateMergeTiebreak
    {
        /// <summary>
        /// Gets or sets the tiebreak tool id
        /// </summary>
        public int TiebreakId { get; set; }

        /// <summary>
        /// Gets or sets what group tiebreak applies to
        /// </summary>
        public MergeTiebreakApplication ApplyTo { get; set; }
    }
}
