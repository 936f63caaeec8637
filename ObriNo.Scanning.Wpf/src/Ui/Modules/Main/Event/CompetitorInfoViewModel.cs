/*
 * Holds one competitor's identity, tyre and scan details for display. It has no derived values and
 * no checks, so any value is accepted as given, including null strings or negative counts.
 */
using ObriNo.Core.UI.Infrastructure;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public class CompetitorInfoViewModel : NotifyObject
    {
        private int _competitorId;
        private string _classCode;
        private string _number;
        private string _name;
        private int _numberOfTyres;
        private bool _isMember;
        private bool _scrutineeringCardScanned;
        private CompetitorTyreState _tyreStatus;

        /// <summary>
        /// Every property, the identifier included, is stored through Set, so a bound view
        /// refreshes whenever a single value is reassigned. No property depends on another, so no
        /// setter raises extra changes.
        /// </summary>
        public int CompetitorId
        {
            get { return _competitorId; }
            set { Set(ref _competitorId, value); }
        }

        public string ClassCode
        {
            get { return _classCode; }
            set { Set(ref _classCode, value); }
        }

        public string Number
        {
            get { return _number; }
            set { Set(ref _number, value); }
        }

        public string Name
        {
            get { return _name; }
            set { Set(ref _name, value); }
        }

        public int NumberOfTyres
        {
            get { return _numberOfTyres; }
            set { Set(ref _numberOfTyres, value); }
        }

        public bool IsMember
        {
            get { return _isMember; }
            set { Set(ref _isMember, value); }
        }

        public bool ScrutineeringCardScanned
        {
            get { return _scrutineeringCardScanned; }
            set { Set(ref _scrutineeringCardScanned, value); }
        }

        public CompetitorTyreState TyreStatus
        {
            get { return _tyreStatus; }
            set { Set(ref _tyreStatus, value); }
        }
    }
}
