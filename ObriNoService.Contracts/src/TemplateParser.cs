/*
 * Turns stored event-template JSON into the argument objects used to create an event.
 * DeserializeTemplateParameters reads the JSON text into the loosely typed EventTemplateArgs,
 * whose object-typed members may hold a JArray, a boxed long or a string. ParseTemplate then
 * normalises those values into a new EventTemplateParseResult: it copies scalar settings, turns id
 * lists into int arrays, and hands grid settings, sessions and merges to the private helpers. The
 * type checks throughout match Json.NET's representations, and each call builds fresh objects
 * without shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriNo.Core.Enums;
using ObriNo.Core.Extensions;
using ObriNoService.Contracts.Dto.Template;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ObriNoService.Contracts
{
    public static class TemplateParser
    {
        /// <summary>
        /// Deserializes template parameters
        /// </summary>
        /// <returns>EventTemplateArgs.</returns>
        public static EventTemplateArgs DeserializeTemplateParameters(string data)
        {
            // Null text skips parsing entirely and falls through to the default args below.
            if (data != null)
            {
                // Any Json.NET failure is swallowed here, such as malformed text or a string where
                // an int member is expected, so bad template text yields default args instead of
                // an exception.
                try
                {
                    // Camel-case naming means members like classIds and gridSettings match the
                    // stored keys. Members typed as object come back as a JArray for a JSON array
                    // and as a boxed long, not an int, for a JSON whole number.
                    var settings = new JsonSerializerSettings
                    {
                        ContractResolver = new DefaultContractResolver
                        {
                            NamingStrategy = new CamelCaseNamingStrategy()
                        }
                    };

                    return JsonConvert.DeserializeObject<EventTemplateArgs>(data, settings);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // Reached for null input or a failed parse: every member is at its default, so
            // ImportDrivers is null and ChampEvent, CreateKarts and Publish are false.
            return new EventTemplateArgs();
        }


        /// <summary>
        /// Parse an event template
        /// </summary>        
        public static EventTemplateParseResult ParseTemplate(
            int templateId,
            string templateName,
            EventTemplateArgs eventTemplate,
            KartAssignmentType defaultKartAssignmentType)
        {
            // TemplateArgs is created in the result's constructor and has no setter, so all later
            // writes go onto that existing instance.
            var result = new EventTemplateParseResult { TemplateId = templateId, TemplateName = templateName };            

            // A missing importDrivers key counts as true; only an explicit false turns importing
            // off. The same rule feeds ImportCompetitors further down.
            result.ImportDrivers = eventTemplate.ImportDrivers ?? true;
            result.IsChampEvent = eventTemplate.ChampEvent;
            result.CreateKarts = eventTemplate.CreateKarts;

            var templateArgs = result.TemplateArgs;
            templateArgs.TemplateId = templateId;
            templateArgs.TemplateName = templateName;
            templateArgs.EventName = eventTemplate.EventName;
            // Event date and start time come from the local clock at parse time, not from the
            // template, so parsing the same template twice can give different start times.
            templateArgs.EventDate = DateTime.Today;
            templateArgs.StartTime = DateTime.Now.RoundUp(15);


            // Optional values like this are only written when present, so a missing key leaves the
            // Dto's own default in place.
            if (eventTemplate.PromoterId != null)
            {
                templateArgs.PromoterId = eventTemplate.PromoterId.Value;
            }

            // ClassIds takes precedence over the single ClassId. When both are absent,
            // RaceClassIds is not assigned here at all.
            if (eventTemplate.ClassIds != null)
            {
                // The cast succeeds for a JArray because IEnumerable<T> is covariant and JToken is
                // a reference type. A plain string does not match, because it enumerates chars,
                // which are value types.
                var classIds = eventTemplate.ClassIds as IEnumerable<object>;
                // When this is not a list, a bare JSON whole number (a boxed long) becomes a
                // one-element list. Any other shape, such as a string or a decimal, gives an empty
                // list.
                if (classIds != null)
                {
                    // parse list of class ids
                    var classIdsList = new List<int>();
                    foreach (var item in classIds)
                    {
                        int classId;
                        // Each item is parsed from its text. For example, ["3", 4, "x",
                        // 3000000000] gives [3, 4]: non-numeric text and values outside int range
                        // fail TryParse and are dropped, while duplicates are kept.
                        if (int.TryParse(item.ToString(), out classId))
                        {
                            classIdsList.Add(classId);
                        }
                    }
                    templateArgs.RaceClassIds = classIdsList.ToArray();
                }
                else if (eventTemplate.ClassIds is long)
                {
                    // parse class id
                    templateArgs.RaceClassIds = new[] { (int)(long)eventTemplate.ClassIds };
                }
                else
                {
                    // invalid ids
                    templateArgs.RaceClassIds = new int[0];
                }                                
            }
            else if (eventTemplate.ClassId != null)
            {
                templateArgs.RaceClassIds = new[] { eventTemplate.ClassId.Value };
            }


            // Championship ids follow the same three shapes as class ids. Unlike class ids, a
            // missing key still produces an empty array.
            if (eventTemplate.ChampionshipIds != null)
            {
                var champIds = eventTemplate.ChampionshipIds as IEnumerable<object>;
                if (champIds != null)
                {
                    // parse list of champ ids
                    var champIdsList = new List<int>();
                    foreach (var item in champIds)
                    {
                        int champId;
                        // A mixed list such as [7, "8", null] gives [7, 8]; a JSON null item has
                        // empty text and is skipped.
                        if (int.TryParse(item.ToString(), out champId))
                        {
                            champIdsList.Add(champId);
                        }
                    }
                    templateArgs.ChampionshipIds = champIdsList.ToArray();
                }
                else if (eventTemplate.ChampionshipIds is long)
                {
                    // parse champ id
                    templateArgs.ChampionshipIds = new[] { (int)(long)eventTemplate.ChampionshipIds };
                }
                else
                {
                    // invalid ids
                    templateArgs.ChampionshipIds = new int[0];
                }
            }
            else
            {
                templateArgs.ChampionshipIds = new int[0];
            }


            if (eventTemplate.TrackId != null)
            {
                templateArgs.TrackId = eventTemplate.TrackId.Value;
            }

            if (eventTemplate.KartAssignment != null)
            {
                templateArgs.KartAssignmentType = eventTemplate.KartAssignment.Value;
                // Blank means the caller's default applies. The default is only used when the key
                // is present and Blank; a missing key leaves KartAssignmentType untouched.
                if (templateArgs.KartAssignmentType == KartAssignmentType.Blank)
                {
                    templateArgs.KartAssignmentType = defaultKartAssignmentType;
                }                
            }

            if (eventTemplate.UseSameKart != null)
            {
                templateArgs.RetainKartAcrossSessions = eventTemplate.UseSameKart.Value;
            }

            if (eventTemplate.NumberDisplayMode != null)
            {
                templateArgs.NumberDisplayMode = eventTemplate.NumberDisplayMode.Value;
            }

            if (eventTemplate.UseTxMap != null)
            {
                templateArgs.UseTransponderMap = eventTemplate.UseTxMap.Value;
            }


            // A missing allocateKartNumbers key means no allocation across classes.
            templateArgs.AllocateKartNumbers = eventTemplate.AllocateKartNumbers ?? false;


            // Competitor count and prefix are only set when karts are being created. A null, empty
            // or whitespace prefix falls back to "Driver".
            if (eventTemplate.CreateKarts)
            {
                templateArgs.NumberOfCompetitors = eventTemplate.NumberOfDrivers;
                templateArgs.CompetitorPrefix = !String.IsNullOrWhiteSpace(eventTemplate.CompetitorPrefix)
                    ? eventTemplate.CompetitorPrefix
                    : "Driver";
            }

            // Uses the same missing-means-true rule as result.ImportDrivers, so both flags always
            // agree.
            templateArgs.ImportCompetitors = eventTemplate.ImportDrivers ?? true;


            // When Publish is false, both PublishResults and ResultCodePrefix keep their Dto
            // defaults. The prefix is copied only when publishing and not blank.
            if (eventTemplate.Publish)
            {
                templateArgs.PublishResults = eventTemplate.Publish;
                if (!String.IsNullOrWhiteSpace(eventTemplate.ResultCodePrefix))
                {
                    templateArgs.ResultCodePrefix = eventTemplate.ResultCodePrefix;
                }
            }

            // Only a true value is written here; false leaves whatever the Dto starts with.
            // Interleave below works the same way.
            if (eventTemplate.ShowGridWizard)
            {
                templateArgs.ShowGridWizard = eventTemplate.ShowGridWizard;
            }

            if (eventTemplate.Interleave)
            {
                templateArgs.Interleave = eventTemplate.Interleave;
            }


            // Each grid setting, whether given as one object or as a list, becomes one
            // GridGenerationOptions entry, in the same order.
            var gridSettings = ParseGridSettings(eventTemplate.GridSettings);
            templateArgs.GenerateGridsForGroups = gridSettings.Select(gs => new GridGenerationOptions
             {
                 GroupName = gs.GroupName,
                 HeatsPerDriver = gs.HeatsPerDriver,
                 MaxOnGrid = gs.MaxOnGrid,
                 KeepGroupsTogether = gs.KeepGroupsTogether
             }).ToArray();


            // A missing competitorGroups key gives an empty array rather than null; otherwise the
            // groups are mapped one for one in order.
            templateArgs.CompetitorGroups =
                (eventTemplate.CompetitorGroups ?? new EventTemplateCompetitorGroup[0]).Select(x => new CompetitorGroupTemplateInfo
                {
                    Code = x.Code,
                    Name = x.Name,
                    MinCompetitorThreshold = x.MinCompetitorThreshold
                }).ToArray();

            templateArgs.GroupAssignment = eventTemplate.GroupAssignment;


            // Unlike competitor groups, missing sessions or merges stay null here, because both
            // helpers return null for null input.
            templateArgs.Sessions = GetTemplateSessions(eventTemplate.Sessions);
            templateArgs.Merges = GetTemplateMerges(eventTemplate.Merges);

            return result;
        }


        /// <summary>
        /// A JArray maps to one settings entry per element, a single JObject to a one-element
        /// array, and null or any other value to an empty array. ToObject uses Json.NET's default
        /// serializer, whose case-insensitive name matching still fits camel-case keys.
        /// </summary>
        private static EventTemplateGridSettings[] ParseGridSettings(object gridSettings)
        {
            var array = gridSettings as JArray;
            if (array != null)
            {
                return array.ToObject<EventTemplateGridSettings[]>();
            }

            var obj = gridSettings as JObject;
            if (obj != null)
            {
                var gridSetting = obj.ToObject<EventTemplateGridSettings>();
                return new[] { gridSetting };
            }

            return new EventTemplateGridSettings[0];
        }


        /// <summary>
        /// Returns null for null input; otherwise one SessionTemplateInfo per setting, in input
        /// order.
        /// </summary>
        private static SessionTemplateInfo[] GetTemplateSessions(EventTemplateSessions[] sessionSettings)
        {
            if (sessionSettings == null) return null;

            var list = new List<SessionTemplateInfo>();
            foreach (var setting in sessionSettings)
            {
                // Offset is read as minutes, so 90 becomes 1:30:00 and null stays null. DayOffset
                // is copied as a raw day count.
                var sessionTemplateInfo = new SessionTemplateInfo
                {
                    Name = setting.Name,
                    SessionTypeId = setting.Type,
                    Duration = setting.Duration,
                    ResultCopies = setting.Results,
                    GridCopies = setting.Grids,
                    CompetitorResultCopies = setting.CompetitorResults,
                    SplitPointsByClass = setting.SplitPointsByClass,
                    SplitGridPointsByClass = setting.SplitGridPointsByClass,
                    SeparateResultsByClass = setting.SeparateResultsByClass,
                    StartTimeOffset = setting.Offset == null ? (TimeSpan?)null : TimeSpan.FromMinutes(setting.Offset.Value),
                    StartDayOffset = setting.DayOffset,
                    CompetitorGroupCode = setting.CompetitorGroupCode,
                    ChampSessionTypeId = setting.ChampSessionTypeId,
                    MinGroups = setting.MinGroups,
                    HeatGridNumber = setting.HeatGridNumber,
                    TrackId = setting.TrackId,
                    MinCompetitorsThreshold = setting.MinCompetitorsThreshold,
                    HideUnknownTxpOnResult = setting.HideUnknownTxp
                };

                if (setting.Sequence != null)
                {
                    sessionTemplateInfo.Sequence = setting.Sequence;
                }

                // Promote is only used for repecharge sessions; a Promote value without a
                // non-blank Repecharge is ignored.
                if (!String.IsNullOrWhiteSpace(setting.Repecharge))
                {
                    sessionTemplateInfo.Repecharge = setting.Repecharge;
                    if (setting.Promote != null)
                    {
                        sessionTemplateInfo.Promote = setting.Promote.Value;
                    }
                }

                if (setting.AutoQualifiers != null)
                {
                    sessionTemplateInfo.AutoQualifiers = setting.AutoQualifiers.Value;
                }

                if (setting.Skip != null)
                {
                    sessionTemplateInfo.Skip = setting.Skip.Value;
                }

                // GridKey and Group are only set from non-blank text, so whitespace counts as
                // absent.
                if (!String.IsNullOrWhiteSpace(setting.Key))
                {
                    sessionTemplateInfo.GridKey = setting.Key;
                }

                if (!String.IsNullOrWhiteSpace(setting.Group))
                {
                    sessionTemplateInfo.Group = setting.Group;
                }

                // Shared out target for the numeric-string branches of both points-scheme blocks
                // below.
                int schemeId;
                if (setting.PointsSchemeId != null)
                {
                    // PointsSchemeId may be an array, a single number or a numeric string. A JSON
                    // number comes back as a boxed long.
                    var ids = setting.PointsSchemeId as IEnumerable<object>;
                    // This yields null for anything that is not a boxed long, including a double
                    // such as 2.5 or a string.
                    var id = (int?)(setting.PointsSchemeId as long?);
                    var str = setting.PointsSchemeId as string;
                    // The shapes are checked as list, then whole number, then numeric string; for
                    // example "12" gives [12]. A value matching none of them, such as "abc" or
                    // 2.5, leaves PointsSchemeIds unassigned, while a missing key gives an empty
                    // array.
                    if (ids != null)
                    {
                        // parse list of scheme ids
                        var idsList = new List<int>();
                        foreach (var item in ids)
                        {
                            int itemInt;
                            if (int.TryParse(item.ToString(), out itemInt))
                            {
                                idsList.Add(itemInt);
                            }
                        }
                        sessionTemplateInfo.PointsSchemeIds = idsList.ToArray();
                    }
                    else if (id != null)
                    {
                        sessionTemplateInfo.PointsSchemeIds = new[] { id.Value };
                    }
                    else if (str != null && int.TryParse(str, out schemeId))
                    {
                        sessionTemplateInfo.PointsSchemeIds = new[] { schemeId };
                    }
                }
                else
                {
                    sessionTemplateInfo.PointsSchemeIds = new int[0];
                }

                // The championship points ids accept the same three shapes, and a missing key
                // again gives an empty array.
                if (setting.ChampPointsId != null)
                {
                    var ids = setting.ChampPointsId as IEnumerable<object>;
                    int? id = (int?)(setting.ChampPointsId as long?);
                    var str = setting.ChampPointsId as string;
                    if (ids != null)
                    {
                        // parse list of scheme ids
                        var idsList = new List<int>();
                        foreach (var item in ids)
                        {
                            int itemInt;
                            if (int.TryParse(item.ToString(), out itemInt))
                            {
                                idsList.Add(itemInt);
                            }
                        }
                        sessionTemplateInfo.ChampPointsSchemeIds = idsList.ToArray();
                    }
                    else if (id != null)
                    {
                        sessionTemplateInfo.ChampPointsSchemeIds = new[] { id.Value };
                    }
                    else if (str != null && int.TryParse(str, out schemeId))
                    {
                        sessionTemplateInfo.ChampPointsSchemeIds = new[] { schemeId };
                    }
                }
                else
                {
                    sessionTemplateInfo.ChampPointsSchemeIds = new int[0];
                }

                // Only a session without a grid block reads AllCompetitors and AutoAssignTx; when
                // a grid is present, those two flags are ignored.
                var grid = setting.Grid;
                if (grid != null)
                {
                    sessionTemplateInfo.Grid = new SessionTemplateGrid
                    {
                        GridTypeId = grid.Type,
                        TiebreakId = grid.Tiebreak,
                        SplitGridByClass = grid.SplitGridByClass,
                    };

                    // A list gives each item's text, a single string gives a one-name array, and
                    // any other value, such as a number, gives an empty array. A missing GroupName
                    // leaves GroupNames unassigned.
                    if (grid.GroupName != null)
                    {
                        var groupNames = grid.GroupName as IEnumerable<object>;
                        var groupName = grid.GroupName as string;
                        if (groupNames != null)
                        {
                            sessionTemplateInfo.Grid.GroupNames = groupNames.Select(g => g.ToString()).ToArray();
                        }
                        else if (groupName != null)
                        {
                            sessionTemplateInfo.Grid.GroupNames = new[] { groupName };
                        }
                        else
                        {
                            sessionTemplateInfo.Grid.GroupNames = new string[0];
                        }
                    }

                    if (grid.Reverse != null)
                    {
                        sessionTemplateInfo.Grid.Reverse = grid.Reverse.Value;
                    }

                    if (grid.ReverseTop != null)
                    {
                        sessionTemplateInfo.Grid.ReverseTop = grid.ReverseTop.Value;
                    }

                    // The offset is only copied together with SelectNthDrivers; an offset on its
                    // own is ignored.
                    if (grid.SelectNthDrivers != null)
                    {
                        sessionTemplateInfo.Grid.SelectNthDriver = grid.SelectNthDrivers;
                        sessionTemplateInfo.Grid.SelectNthOffset = grid.SelectNthOffset;
                    }

                    // A missing gridOption becomes the enum member with value 0. Any integer is
                    // cast to the enum without a range check.
                    sessionTemplateInfo.Grid.GridOption = (GridOption)(grid.GridOption ?? 0);

                    // Only the list form is read, and the result goes on the session rather than
                    // its Grid. A lone string is not IEnumerable<object>, so it is ignored.
                    if (grid.MergeGroups != null)
                    {
                        var groups = grid.MergeGroups as IEnumerable<object>;
                        if (groups != null)
                        {
                            sessionTemplateInfo.MergeGroups = groups.Select(g => g.ToString()).ToArray();
                        }
                    }
                }
                else
                {
                    if (setting.AllCompetitors != null)
                    {
                        sessionTemplateInfo.AllCompetitors = setting.AllCompetitors.Value;
                    }
                    if (setting.AutoAssignTx != null)
                    {
                        sessionTemplateInfo.AutoAssignTx = setting.AutoAssignTx.Value;
                    }
                }

                // Sync targets are session references kept as text and only copied when not blank.
                if (!String.IsNullOrWhiteSpace(setting.SyncGrid))
                {
                    sessionTemplateInfo.SyncGridsWithSession = setting.SyncGrid;
                }

                if (!String.IsNullOrWhiteSpace(setting.SyncKarts))
                {
                    sessionTemplateInfo.SyncKartAssignmentsWithSession = setting.SyncKarts;
                }                                

                list.Add(sessionTemplateInfo);
            }
            return list.ToArray();
        }


        /// <summary>
        /// Returns null for null input; otherwise one MergeTemplateInfo per merge, in input order.
        /// </summary>
        private static MergeTemplateInfo[] GetTemplateMerges(EventTemplateMerges[] mergeSettings)
        {
            if (mergeSettings == null) return null;

            var list = new List<MergeTemplateInfo>();
            foreach (var merge in mergeSettings)
            {
                // Any breakdown option other than SeparateGroups collapses to Default.
                var mergeTemplateInfo = new MergeTemplateInfo
                {
                    Name = merge.Name,
                    MergeOn = merge.MergeOn,
                    MergeOption = merge.Option,
                    MergeTypeId = merge.Type,
                    ScoresToCount = merge.ScoresToCount,
                    SplitBySubClass = merge.SplitBySubClass,
                    SplitByClass = merge.SplitByClass,
                    NumberOfGroups = merge.NumberOfGroups,
                    BreakdownOption = merge.BreakdownOption == MergeBreakdownOption.SeparateGroups
                        ? MergeBreakdownOption.SeparateGroups
                        : MergeBreakdownOption.Default,
                    PublishAsLeaderboard = merge.PublishLeaderboard
                };

                // A single Tiebreak takes precedence over the Tiebreaks list and applies to all
                // groups.
                if (merge.Tiebreak != null)
                {
                    mergeTemplateInfo.MergeTiebreak = new MergeTiebreakTemplateInfo
                    {
                        TiebreakId = merge.Tiebreak.Value,
                        AppliesTo = MergeTiebreakApplication.All
                    };
                }
                else if (merge.Tiebreaks != null)
                {
                    var tiebreaks = merge.Tiebreaks.Select(tb => new MergeTiebreakTemplateInfo
                                {
                                    TiebreakId = tb.TiebreakId,
                                    AppliesTo = tb.ApplyTo                                    
                                }).ToList();

                    // The list fills at most three fixed slots in order. For example, four entries
                    // lose the fourth, one entry leaves slots two and three null, and an empty
                    // list leaves all three null.
                    mergeTemplateInfo.MergeTiebreak = tiebreaks.Count > 0 ? tiebreaks[0] : null;
                    mergeTemplateInfo.MergeTiebreak2 = tiebreaks.Count > 1 ? tiebreaks[1] : null;
                    mergeTemplateInfo.MergeTiebreak3 = tiebreaks.Count > 2 ? tiebreaks[2] : null;                      
                }

                if (merge.Group != null)
                {
                    mergeTemplateInfo.GroupNames = merge.Group;
                }

                if (merge.PointsSchemeId != null)
                {
                    mergeTemplateInfo.PointsSchemeId = merge.PointsSchemeId.Value;
                }

                // Only a list or a whole number is accepted here. A string, even a numeric one
                // such as "7", lands in the empty-array branch, unlike in session points.
                if (merge.ChampPointsId != null)
                {
                    var ids = merge.ChampPointsId as IEnumerable<object>;
                    if (ids != null)
                    {
                        // parse list of scheme ids
                        var idsList = new List<int>();
                        foreach (var item in ids)
                        {
                            int itemInt;
                            if (int.TryParse(item.ToString(), out itemInt))
                            {
                                idsList.Add(itemInt);
                            }
                        }
                        mergeTemplateInfo.ChampPointsSchemeIds = idsList.ToArray();
                    }
                    else
                    {
                        var id = (int?)(merge.ChampPointsId as long?);
                        if (id != null)
                        {
                            mergeTemplateInfo.ChampPointsSchemeIds = new[] { id.Value };
                        }
                        else
                        {
                            mergeTemplateInfo.ChampPointsSchemeIds = new int[0];
                        }
                    }
                }
                else
                {
                    mergeTemplateInfo.ChampPointsSchemeIds = new int[0];
                }

                // The championship type code is copied as given, including null.
                mergeTemplateInfo.ChampSessionTypeCode = merge.ChampTypeCode;

                list.Add(mergeTemplateInfo);
            }

            return list.ToArray();
        }
    }
}
