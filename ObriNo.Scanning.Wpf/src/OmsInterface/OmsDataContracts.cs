/*
 * Data-contract types for the JSON exchanged with OMS: each DataMember names the snake_case key a
 * property maps to, and properties without DataMember stay out of serialization. Event info
 * carries a venue; the wrappers carry event details, whose entries describe competitors, alongside
 * tyre records. Class info carries its entrants. Entries can compute a hash over their fields, so
 * a caller can compare an imported entry against an earlier one.
 */
using System;
using System.Runtime.Serialization;
using ObriNo.Core.Model;
using ObriNo.Scanning.Wpf.Models;

namespace ObriNo.Scanning.Wpf.OmsInterface
{
    /// <summary>
    /// Summary of one event; start_time arrives as text and is parsed by OmsImportMapper, which
    /// falls back to a fixed hour when the format does not match.
    /// </summary>
    [DataContract]
    public class OmsEventInfo
    {
        [DataMember(Name="id")]
        public int Id { get; set; }
        [DataMember(Name = "account_id")]
        public int AccountId { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        /// <summary>
        /// OmsImportMapper keeps only the date part of this value.
        /// </summary>
        [DataMember(Name = "date")]
        public DateTime Date { get; set; }
        [DataMember(Name = "start_time")]
        public string StartTime { get; set; }        
        /// <summary>
        /// May be null; OmsImportMapper then uses an empty circuit name.
        /// </summary>
        [DataMember(Name = "venue")]
        public OmsVenue Venue { get; set; }
    }

    [DataContract]
    public class OmsVenue
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }        
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Carries a single event and a list of events side by side with tyre records; the array
    /// initializers give an instance created with new empty arrays rather than null.
    /// </summary>
    [DataContract]
    public class OmsEventWrapper
    {
        [DataMember(Name = "event")]
        public OmsEventDetails Event { get; set; }
        [DataMember(Name = "events")]
        public OmsEventDetails[] Events { get; set; } = new OmsEventDetails[0];
        [DataMember(Name = "tyres")]
        public OmsTyreInfo[] Tyres { get; set; } = new OmsTyreInfo[0];

        /// <summary>
        /// No DataMember, so data-contract serialization skips these two; they exist only in
        /// memory.
        /// </summary>
        public string ImportUri { get; set; }
        public string ImportFile { get; set; }
    }

    [DataContract]
    public class OmsTyresWrapper
    {
        /// <summary>
        /// Same shape as OmsEventWrapper but with tyre history records and no single-event member.
        /// </summary>
        [DataMember(Name = "events")]
        public OmsEventDetails[] Events { get; set; } = new OmsEventDetails[0];
        [DataMember(Name = "tyres")]
        public OmsTyreHistoryInfo[] Tyres { get; set; } = new OmsTyreHistoryInfo[0];

        public string ImportUri { get; set; }
        public string ImportFile { get; set; }
    }

    [DataContract]
    public class OmsEventDetails
    {
        /// <summary>
        /// The JSON id fills TmsEventId; the separate oms_event_id is nullable and may be absent.
        /// </summary>
        [DataMember(Name = "id")]
        public int TmsEventId { get; set; }
        [DataMember(Name = "account_id")]
        public int AccountId { get; set; }
        [DataMember(Name = "oms_event_id")]
        public int? OmsEventId { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "date")]
        public DateTime Date { get; set; }
        [DataMember(Name = "venue_name")]        
        public string Venue { get; set; }

        [DataMember(Name = "event_entries")]
        public OmsEventEntry[] Entries { get; set; } = new OmsEventEntry[0];        
    }


    [DataContract]
    public class OmsEventEntry
    {
        /// <summary>
        /// The JSON id fills TmsCompetitorId, and passcode below fills Barcode, so property names
        /// do not follow the keys.
        /// </summary>
        [DataMember(Name = "id")]
        public int TmsCompetitorId { get; set; }
        [DataMember(Name = "class_configuration_id")]
        public int ClassConfigurationId { get; set; }
        [DataMember(Name = "class_name")]
        public string ClassName { get; set; }
        [DataMember(Name = "class_code")]
        public string ClassCode { get; set; }

        /// <summary>
        /// These three ids are nullable, so a missing value stays distinct from 0 here, although
        /// CalculateHash treats both the same.
        /// </summary>
        [DataMember(Name = "oms_event_entry_id")]
        public int? OmsEventEntryId { get; set; }
        [DataMember(Name = "oms_customer_id")]
        public int? OmsCustomerId { get; set; }
        [DataMember(Name = "privenex_id")]
        public int? PrivenexId { get; set; }
        [DataMember(Name = "firstname")]
        public string FirstName { get; set; }
        [DataMember(Name = "lastname")]
        public string LastName { get; set; }
        [DataMember(Name = "race_number")]
        public string RaceNumber { get; set; }
        [DataMember(Name = "passcode")]
        public string Barcode { get; set; }
        [DataMember(Name = "license_number")]
        public string LicenceNumber { get; set; }
        [DataMember(Name = "nationality")]
        public string Nationality { get; set; }
        /// <summary>
        /// IsMember is part of CalculateHash, so a change in membership counts as an entry change.
        /// </summary>
        [DataMember(Name = "oms_member")]
        public bool IsMember { get; set; }

        /// <summary>
        /// Equal field values give an equal result. Null strings hash like empty strings and null
        /// ids hash like 0, so null and ""/0 count as no change. TmsCompetitorId, ClassName and
        /// PrivenexId are left out, so changes to them don't alter the result. string.GetHashCode is
        /// not guaranteed stable across runtimes, so a stored value may not match after a runtime
        /// change.
        /// </summary>
        public int CalculateHash()
        {
            // Adding or removing a field here changes which edits the hash notices; any new entry
            // field that should count as a change must be added to this chain.
            return new Hash().Add(ClassConfigurationId.GetHashCode())
                .Add((ClassCode ?? string.Empty).GetHashCode())
                .Add((OmsEventEntryId ?? 0).GetHashCode())
                .Add((OmsCustomerId ?? 0).GetHashCode())
                .Add((FirstName ?? string.Empty).GetHashCode())
                .Add((LastName ?? string.Empty).GetHashCode())
                .Add((RaceNumber ?? string.Empty).GetHashCode())
                .Add((Barcode ?? string.Empty).GetHashCode())
                .Add((LicenceNumber ?? string.Empty).GetHashCode())
                .Add((Nationality ?? string.Empty).GetHashCode())
                .Add(IsMember.GetHashCode())
                .Val;
        }
    }

    /// <summary>
    /// A class with its entrants; champ_code fills ClassCode. Competitors has no initializer, so it
    /// is null when built with new or when the entrants key is missing.
    /// </summary>
    [DataContract]
    public class OmsClassInfo
    {
        [DataMember(Name="id")]
        public int Id { get; set; }
        [DataMember(Name="name")]
        public string ClassName { get; set; }
        [DataMember(Name="champ_code")]
        public string ClassCode { get; set; }
        [DataMember(Name = "entrants")]
        public OmsCompetitor[] Competitors { get; set; }
    }

    /// <summary>
    /// One entrant of an OmsClassInfo.
    /// </summary>
    [DataContract]
    public class OmsCompetitor
    {
        [DataMember(Name="id")]
        public int Id { get; set; }
        [DataMember(Name="name")]
        public string Name { get; set; }
        [DataMember(Name="number")]
        public string Number { get; set; }
        /// <summary>
        /// Nullable, so an entrant without a registration position keeps null rather than 0.
        /// </summary>
        [DataMember(Name="reg_pos")]
        public short? RegistrationOrder { get; set; }
        [DataMember(Name="customer_id")]
        public int CustomerId { get; set; }
        [DataMember(Name="novice")]
        public bool IsNovice { get; set; }
        [DataMember(Name="license_number")]
        public string LicenseNumber { get; set; }
        [DataMember(Name="tx_number")]
        public string TransponderNumber { get; set; }
        [DataMember(Name="late_entry")]
        public bool IsLateEntry { get; set; }
        [DataMember(Name="club_member")]
        public bool IsClubMember{ get; set; }
        [DataMember(Name="team")]
        public string TeamName { get; set; }
        [DataMember(Name="country")]
        public string CountryCode { get; set; }
        [DataMember(Name="engine")]
        public string Engine { get; set; }
        [DataMember(Name="chassis")]
        public string Chassis { get; set; }
        [DataMember(Name="hire_tx")]
        public string HireTransponder { get; set; }
        [DataMember(Name="class")]
        public string SubClass { get; set; }
    }    

    /// <summary>
    /// A single tyre record tied to an event and competitor; the id is a Guid, item and tyre types
    /// are enums, and tms_event_entry_id fills TmsCompetitorId.
    /// </summary>
    [DataContract]
    public class OmsTyreInfo
    {
        [DataMember(Name = "tyre_history_id")]
        public Guid TyreHistoryId { get; set; }
        /// <summary>
        /// Value-type members such as this one fall back to their defaults, such as 0 or false,
        /// when their key is absent.
        /// </summary>
        [DataMember(Name = "created_timestamp")]
        public DateTime CreatedTimestamp { get; set; }
        [DataMember(Name = "tms_event_id")]
        public int TmsEventId { get; set; }
        [DataMember(Name = "tms_event_entry_id")]
        public int TmsCompetitorId { get; set; }
        /// <summary>
        /// Not nullable here, unlike on OmsEventEntry, so a missing customer id reads as 0.
        /// </summary>
        [DataMember(Name= "oms_customer_id")]
        public int OmsCustomerId { get; set; }
        [DataMember(Name = "competitor_name")]
        public string CompetitorName { get; set; }
        [DataMember(Name = "race_number")]
        public string CompetitorNumber { get; set; }
        [DataMember(Name = "item_type")]
        public ItemType ItemType { get; set; }
        [DataMember(Name = "barcode")]
        public string Barcode { get; set; }
        [DataMember(Name = "class_code")]
        public string ClassCode { get; set; }
        [DataMember(Name = "license_number")]
        public string Licence { get; set; }
        [DataMember(Name = "tyre_type")]
        public TyreType TyreType { get; set; }
        [DataMember(Name="restricted")]
        public bool Restricted { get; set; }
        [DataMember(Name="restriction_group_id")]
        public int? RestrictionGroupId { get; set; }
        [DataMember(Name = "unregistered")]
        public bool Unregistered { get; set; }
        [DataMember(Name = "unregistered_timestamp")]
        public DateTime? UnregisteredTimestamp { get; set; }
    }

    /// <summary>
    /// A lighter tyre record used by OmsTyresWrapper: the same Guid id, item and tyre types, but no
    /// created timestamp, event entry id, competitor number or restriction fields.
    /// </summary>
    [DataContract]
    public class OmsTyreHistoryInfo
    {
        [DataMember(Name = "tyre_history_id")]
        public Guid TyreHistoryId { get; set; }
        [DataMember(Name = "tms_event_id")]
        public int TmsEventId { get; set; }
        [DataMember(Name = "competitor_name")]
        public string CompetitorName { get; set; }
        [DataMember(Name = "barcode")]
        public string Barcode { get; set; }
        [DataMember(Name = "class_code")]
        public string ClassCode { get; set; }
        [DataMember(Name = "tyre_type")]
        public TyreType TyreType { get; set; }
        [DataMember(Name = "item_type")]
        public ItemType ItemType { get; set; }
        [DataMember(Name = "oms_customer_id")]
        public int OmsCustomerId { get; set; }
        [DataMember(Name="license_number")]
        public string LicenceNumber { get; set; }
        /// <summary>
        /// Only the flag travels; no unregistered timestamp is kept on this type.
        /// </summary>
        [DataMember(Name="unregistered")]
        public bool Unregistered { get; set; }
    }
}
