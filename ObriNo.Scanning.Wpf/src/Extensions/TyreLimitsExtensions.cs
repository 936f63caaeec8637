/*
 * Copies a TyreLimits model into contract objects, either a plain TyreLimitsInfo or one tagged
 * with a class and a racing flag. Both methods copy the same thirteen settings: four switches,
 * three warning thresholds and six per-championship maximums. A setting added to TyreLimits must
 * be added to both initialisers, or it will be silently dropped.
 */
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Extensions
{
    public static class TyreLimitsExtensions
    {
        public static TyreLimitsInfo ToTyreLimitsInfo(this TyreLimits tl)
        {
            return new TyreLimitsInfo
            {
                RestrictTyres = tl.RestrictTyres,
                RequireTyreType = tl.RequireTyreType,
                RecordWetTyres = tl.RecordWetTyres,
                RecordPracticeTyres = tl.RecordPracticeTyres,
                SlickTyreWarningThreshold = tl.SlickTyreWarningThreshold,
                WetTyreWarningThreshold = tl.WetTyreWarningThreshold,
                PracticeTyreWarningThreshold = tl.PracticeTyreWarningThreshold,
                MaxTyresPerChamp = tl.MaxTyresPerChamp,
                MaxFrontsPerChamp = tl.MaxFrontsPerChamp,
                MaxRearsPerChamp = tl.MaxRearsPerChamp,
                MaxWetTyresPerChamp = tl.MaxWetTyresPerChamp,
                MaxWetFrontsPerChamp = tl.MaxWetFrontsPerChamp,
                MaxWetRearsPerChamp = tl.MaxWetRearsPerChamp
            };
        }

        /// <summary>
        /// The cls argument is assigned as passed and isRacing is taken from the caller rather than
        /// from tl. The rest is a field-for-field copy matching ToTyreLimitsInfo, and a null tl
        /// throws NullReferenceException.
        /// </summary>
        public static ClassTyreLimitsInfo ToClassTyreLimitsInfo(this TyreLimits tl, ClassInfo cls, bool isRacing)
        {
            return new ClassTyreLimitsInfo
            {
                Class = cls,
                IsRacing = isRacing,
                RestrictTyres = tl.RestrictTyres,
                RequireTyreType = tl.RequireTyreType,
                RecordWetTyres = tl.RecordWetTyres,
                RecordPracticeTyres = tl.RecordPracticeTyres,
                SlickTyreWarningThreshold = tl.SlickTyreWarningThreshold,
                WetTyreWarningThreshold = tl.WetTyreWarningThreshold,
                PracticeTyreWarningThreshold = tl.PracticeTyreWarningThreshold,
                MaxTyresPerChamp = tl.MaxTyresPerChamp,
                MaxFrontsPerChamp = tl.MaxFrontsPerChamp,
                MaxRearsPerChamp = tl.MaxRearsPerChamp,
                MaxWetTyresPerChamp = tl.MaxWetTyresPerChamp,
                MaxWetFrontsPerChamp = tl.MaxWetFrontsPerChamp,
                MaxWetRearsPerChamp = tl.MaxWetRearsPerChamp
            };
        }
    }
}
