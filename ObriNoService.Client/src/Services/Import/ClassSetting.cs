using System;

namespace ObriNoService.Client.Services.Import
{
    /// <summary>
    /// One class row of an event being created: the race class, its championship (0 for none),
    /// its group and sub class. Id ties the row to a booked class grouping (Guid.Empty for none).
    /// </summary>
    public class ClassSetting
    {
        public ClassSetting(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public int? RaceClassId { get; set; }

        public int ChampionshipId { get; set; }

        public string? GroupName { get; set; }

        public string? SubClass { get; set; }

        public string? ClassCode { get; set; }

        public int NumberOfCompetitors { get; set; }
    }
}
