/*
 * Holds a class's identity and competitor counts for binding, and derives a display string of how
 * many competitors are still to be scanned. ScanCount is computed on every read and has no field
 * of its own, so each count setter stores its value through the base Set helper and then raises a
 * change for ScanCount.
 */
using ObriNo.Core.UI.Infrastructure;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class ClassViewModel : NotifyObject
    {
        private int _competitorCount;
        private int _scannedCompetitorCount;
        private int _scCompetitorCount;

        public int ClassId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public int CompetitorCount
        {
            get { return _competitorCount; }
            set
            {
                Set(ref _competitorCount, value);
                NotifyOfPropertyChange(() => ScanCount);
            }
        }

        public int ScannedCompetitorCount
        {
            get { return _scannedCompetitorCount; }
            set
            {
                Set(ref _scannedCompetitorCount, value);
                NotifyOfPropertyChange(() => ScanCount);
            }
        }

        public int ScCompetitorCount
        {
            get { return _scCompetitorCount; }
            set
            {
                Set(ref _scCompetitorCount, value);
                NotifyOfPropertyChange(() => ScanCount);
            }
        }

        public bool HasCompetitors => CompetitorCount > 0;

        /// <summary>
        /// A class id below 1 shows the raw total, and a real class with no competitors shows a
        /// dash. Otherwise it shows unscanned over total, so 12 competitors with 5 scanned reads "7
        /// / 12".
        /// </summary>
        public string ScanCount
        {
            get
            {
                if (ClassId < 1)
                    return CompetitorCount.ToString();

                if (CompetitorCount == 0)
                    return "-";

                return $"{CompetitorCount - ScannedCompetitorCount} / {CompetitorCount}";
            }
        }
    }
}
