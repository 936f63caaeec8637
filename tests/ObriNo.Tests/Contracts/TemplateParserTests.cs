/*
 * Checks how template JSON becomes event arguments: DeserializeTemplateParameters reads the text,
 * and ParseTemplate combines it with a template id, a name and a default kart assignment. The
 * tests cover mixed id lists, single ids, grids, merges and their tiebreaks, start-time rounding,
 * and what a broken template and a zero kart assignment fall back to.
 */
using System;
using ObriNo.Core.Enums;
using ObriNoService.Contracts;
using Xunit;

namespace ObriNo.Tests.Contracts
{
    public class TemplateParserTests
    {
        /// <summary>
        /// The ids mix numbers, numeric strings and a non-numeric string. The heat has a grid and
        /// an "8l" duration, while the final has "15m+1l" and no grid.
        /// </summary>
        private const string Template = @"{
            ""eventName"": ""Club Sprint"", ""classIds"": [3, ""7"", ""x""], ""championshipIds"": [4], ""trackId"": 2,
            ""kartAssignment"": 0, ""importDrivers"": false, ""champEvent"": true,
            ""competitorGroups"": [ { ""code"": ""A"", ""name"": ""Group A"", ""minCompetitorThreshold"": 10 } ],
            ""gridSettings"": [ { ""groupName"": ""A"", ""heatsPerDriver"": 3, ""maxOnGrid"": 12 } ],
            ""sessions"": [
                { ""name"": ""Heat 1"", ""type"": 2, ""duration"": ""8l"", ""key"": ""H1"", ""offset"": 30, ""pointsSchemeId"": [5, ""6""],
                  ""grid"": { ""type"": 1, ""tiebreak"": 2, ""groupName"": ""A"", ""reverse"": true, ""mergeGroups"": [""M""] } },
                { ""name"": ""Final"", ""type"": 3, ""duration"": ""15m+1l"", ""allCompetitors"": true } ],
            ""merges"": [ { ""name"": ""Heats"", ""scoresToCount"": 2, ""group"": [""H1""], ""breakdownOption"": 1,
                ""tiebreaks"": [ { ""tiebreakId"": 1, ""applyTo"": 0 }, { ""tiebreakId"": 3, ""applyTo"": 0 } ] } ]
        }";

        [Fact]
        public void ATemplateBecomesEventArgsWithClassesSessionsGridsAndMerges()
        {
            // The fourth argument is the default kart assignment. Here the template's
            // kartAssignment of 0 comes back as the Manual default passed in.
            var result = TemplateParser.ParseTemplate(9, "Sprint", TemplateParser.DeserializeTemplateParameters(Template), KartAssignmentType.Manual);
            var args = result.TemplateArgs;

            Assert.False(result.ImportDrivers);
            Assert.True(result.IsChampEvent);
            Assert.Equal(9, args.TemplateId);
            Assert.Equal("Club Sprint", args.EventName);
            // 3 and "7" are both kept in order as integers, and "x" is dropped rather than failing
            // the parse.
            Assert.Equal(new[] { 3, 7 }, args.RaceClassIds);
            Assert.Equal(new[] { 4 }, args.ChampionshipIds);
            Assert.Equal(2, args.TrackId);
            Assert.Equal(KartAssignmentType.Manual, args.KartAssignmentType);
            // The template gives no start time. StartTime is expected on a quarter-hour mark no
            // earlier than a minute ago.
            Assert.Equal(0, args.StartTime.Minute % 15);
            Assert.True(args.StartTime >= DateTime.Now.AddMinutes(-1));

            Assert.Equal(10, Assert.Single(args.CompetitorGroups).MinCompetitorThreshold);
            Assert.Equal(12, Assert.Single(args.GenerateGridsForGroups).MaxOnGrid);

            Assert.Equal(2, args.Sessions.Length);
            var heat = args.Sessions[0];
            Assert.Equal(2, heat.SessionTypeId);
            Assert.Equal("H1", heat.GridKey);
            // The numeric offset of 30 is read as minutes.
            Assert.Equal(TimeSpan.FromMinutes(30), heat.StartTimeOffset);
            // The mixed [5, "6"] list becomes the integers 5 and 6.
            Assert.Equal(new[] { 5, 6 }, heat.PointsSchemeIds);
            // A single groupName string becomes a one-element GroupNames array.
            Assert.Equal(new[] { "A" }, heat.Grid.GroupNames);
            Assert.True(heat.Grid.Reverse);
            Assert.Equal(new[] { "M" }, heat.MergeGroups);
            Assert.True(args.Sessions[1].AllCompetitors);
            // The final has no grid key, so its Grid stays null instead of becoming an empty grid.
            Assert.Null(args.Sessions[1].Grid);

            var merge = Assert.Single(args.Merges);
            Assert.Equal(new[] { "H1" }, merge.GroupNames);
            // breakdownOption 1 is expected to map to MergeBreakdownOption.Default.
            Assert.Equal(MergeBreakdownOption.Default, merge.BreakdownOption);
            // The tiebreaks list fills MergeTiebreak and MergeTiebreak2 in order. With only two
            // entries the third stays null.
            Assert.Equal(1, merge.MergeTiebreak.TiebreakId);
            Assert.Equal(3, merge.MergeTiebreak2.TiebreakId);
            Assert.Null(merge.MergeTiebreak3);
        }

        [Fact]
        public void ASingleNumericIdIsKept()
        {
            // Each id field holds a bare number instead of a list. champPointsId feeds
            // ChampPointsSchemeIds on both sessions and merges.
            var args = TemplateParser.ParseTemplate(1, "t", TemplateParser.DeserializeTemplateParameters(
                @"{ ""classIds"": 5, ""championshipIds"": 6,
                    ""sessions"": [ { ""name"": ""Heat"", ""pointsSchemeId"": 4, ""champPointsId"": 8 } ],
                    ""merges"": [ { ""name"": ""M"", ""champPointsId"": 7 } ] }"), KartAssignmentType.None).TemplateArgs;

            Assert.Equal(new[] { 5 }, args.RaceClassIds);
            Assert.Equal(new[] { 6 }, args.ChampionshipIds);
            Assert.Equal(new[] { 4 }, args.Sessions[0].PointsSchemeIds);
            Assert.Equal(new[] { 8 }, args.Sessions[0].ChampPointsSchemeIds);
            Assert.Equal(new[] { 7 }, args.Merges[0].ChampPointsSchemeIds);
        }

        [Fact]
        public void ABrokenTemplateActsLikeAnEmptyOneAndBlankKartsTakeTheDefault()
        {
            // Unreadable JSON does not throw. ChampionshipIds comes back empty while Sessions
            // comes back null, so missing collections are not all defaulted the same way.
            var args = TemplateParser.ParseTemplate(1, "t", TemplateParser.DeserializeTemplateParameters("{ not json"), KartAssignmentType.Manual).TemplateArgs;
            Assert.Empty(args.ChampionshipIds);
            Assert.Null(args.Sessions);

            // A kartAssignment of 0 is replaced by the default passed in, here FirstLoopPassing.
            var blank = TemplateParser.ParseTemplate(1, "t", TemplateParser.DeserializeTemplateParameters(@"{ ""kartAssignment"": 0 }"), KartAssignmentType.FirstLoopPassing).TemplateArgs;
            Assert.Equal(KartAssignmentType.FirstLoopPassing, blank.KartAssignmentType);
        }
    }
}
