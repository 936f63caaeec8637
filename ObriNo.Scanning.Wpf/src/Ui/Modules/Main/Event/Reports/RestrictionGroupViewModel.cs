/*
 * Holds one restriction group for selection; its display text is TextOverride when that is set,
 * and otherwise the group id with its event date range.
 */
using System;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public class RestrictionGroupViewModel
    {
        public int GroupId { get; set; }

        public DateTime FirstEventDate { get; set; }

        public DateTime LastEventDate { get; set; }

        public string TextOverride { get; set; }

        /// <summary>
        /// For group 7 this reads 7 followed by both dates in parentheses, each written as a
        /// two-digit day, a month abbreviation and a two-digit year.
        /// </summary>
        public string Text => TextOverride ?? $"{GroupId} ({FirstEventDate:dd-MMM-yy} - {LastEventDate:dd-MMM-yy})";
    }
}
