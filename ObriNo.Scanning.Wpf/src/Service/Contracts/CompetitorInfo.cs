/*
 * Holds one competitor's details: local, TMS and OMS ids, class, licence, pass barcode, racing and
 * member flags, and counts of dry, wet and practice tyres. The debugger shows it as class code,
 * number and name.
 */
#region

using System.Diagnostics;

#endregion

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    [DebuggerDisplay("{ClassCode} {Number} {Name}")]
    public class CompetitorInfo
    {
        private string _number;

        /// <summary>
        ///     The LOCAL DB Id
        /// </summary>
        public int CompetitorId { get; set; }

        /// <summary>
        ///     The TMS Id
        /// </summary>
        public int TmsCompetitorId { get; set; }

        public int? OmsCustomerId { get; set; }
        public string Name { get; set; }

        public string Number
        {
            get { return _number; }
            // A null is stored as an empty string, and any other value is upper-cased with the
            // invariant culture, so "12a" becomes "12A".
            set { _number = (value == null) ? string.Empty : value.ToUpperInvariant(); }
        }

        public int RaceClassId { get; set; }
        public string ClassCode { get; set; }
        public string ClassName { get; set; }
        public string LicenceNumber { get; set; }
        public string Nationality { get; set; }
        public string PassBarcode { get; set; }
        public System.DateTime LastUpdate { get; set; }
        public bool IsRacing { get; set; }

        public bool IsMember { get; set; }
        public int NumberOfDryTyres { get; set; }
        public int NumberOfWetTyres { get; set; }
        public int NumberOfPracticeTyres { get; set; }

        /// <summary>
        /// Computed on each read, so it is always the sum of the three counts, for example 4 + 2 +
        /// 1 = 7.
        /// </summary>
        public int NumberOfTyres { get { return NumberOfDryTyres + NumberOfWetTyres + NumberOfPracticeTyres; } }

        public bool ScrutineeringCardScanned { get; set; }
    }
}
