/*
 * Serves race class, competitor and tyre data to callers of IService by reading and writing
 * through the injected database. Every public method takes the database's DbLock and runs its work
 * inside an Instrument using block, which is given a lambda built from the call's arguments. Most
 * methods return an already completed Task holding a list that was fully read while the lock was
 * held. Writes run in a transaction that is completed on success, or logged, aborted and rethrown
 * on failure. Competitor changes are announced through the messenger, and tyre history rows
 * touched by an update are then sent to the OMS client once the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObriNo.Core;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.Extensions;
using ObriNo.Scanning.Wpf.Models;

namespace ObriNo.Scanning.Wpf.Service
{
	public partial class ServiceImpl : IService
	{
		/// <summary>
		/// All public methods share this database, and they serialise on its DbLock; the same lock
		/// object is taken for plain reads as well as writes.
		/// </summary>
		private readonly IDb _database;
		private readonly OmsInterface.IOmsClient _omsClient;
        private readonly IMessenger _messenger;
		private readonly Core.Infrastructure.Logging.ILogger _logger;

		public ServiceImpl(IDb database, OmsInterface.IOmsClient omsClient, IMessenger messenger, Core.Infrastructure.Logging.ILogger logger)
		{
			_database = database;
			_omsClient = omsClient;
            _messenger = messenger;
			_logger = logger;
		}

		/// <summary>
		/// ToList runs the projection while the lock is still held, so the returned sequence needs
		/// no further database access.
		/// </summary>
		public Task<IEnumerable<Service.Contracts.ClassInfo>> GetClasses()
		{
			lock (_database.DbLock)
			{
				using (Instrument(() => ""))
				{
					return Task.FromResult<IEnumerable<Service.Contracts.ClassInfo>>(_database.GetClasses().Select(c => new Service.Contracts.ClassInfo { ClassId = c.RaceClassId, ClassCode = c.RaceClassCode, ClassName = c.RaceClassName }).ToList());
				}
			}
		}

		/// <summary>
		/// Same mapping as GetClasses, but the rows come from GetRestrictedClasses.
		/// </summary>
		public Task<IEnumerable<Service.Contracts.ClassInfo>> GetRestrictedClasses()
		{
			lock (_database.DbLock)
			{
				using (Instrument(() => ""))
				{
					return Task.FromResult<IEnumerable<Service.Contracts.ClassInfo>>(_database.GetRestrictedClasses().Select(c => new Service.Contracts.ClassInfo { ClassId = c.RaceClassId, ClassCode = c.RaceClassCode, ClassName = c.RaceClassName }).ToList());
				}
			}
		}

		public Task<IEnumerable<Service.Contracts.EventClassInfo>> GetClasses(int eventId, bool configuredClassesOnly)
		{
			lock (_database.DbLock)
			{
				using (Instrument(() => $"{eventId}"))
				{
					var eventClasses = _database.GetClasses(eventId);
					// By default the filter is every class the event returned, so when
					// configuredClassesOnly is false every row passes.
					var classFilter = new HashSet<int>(eventClasses.Select(c => c.RaceClassId));
					if (configuredClassesOnly)
					{
						using (var scope = _database.Database())
						{
                            var clsSettings = scope.Fetch<EventClassSettings>("SELECT * FROM EventClassSettings Where EventId=@0", eventId);
							// The filter is replaced by classes with an IsRacing settings row for
							// this event. For example, with event classes 1, 2 and 3, where class
							// 1 is racing and class 2 is not, only class 1 is returned. A class
							// with no settings row is dropped, and a settings row for a class
							// outside the event adds nothing because the Where runs over
							// eventClasses.
							classFilter = new HashSet<int>(clsSettings.Where(cs => cs.IsRacing).Select(cs => cs.RaceClassId));
						}
					}
					return Task.FromResult<IEnumerable<Service.Contracts.EventClassInfo>>(eventClasses.Where(c => classFilter.Contains(c.RaceClassId))
						.Select(c => new Service.Contracts.EventClassInfo { ClassId = c.RaceClassId, ClassCode = c.RaceClassCode, ClassName = c.RaceClassName, CompetitorCount = c.CompetitorCount, ScannedCompetitorCount = c.ScannedCompetitorCount, ScCompetitorCount = c.ScCompetitorCount }).ToList());
				}
			}
		}

        /// <summary>
        /// Builds one limits entry for every class from GetClasses(scope), not only the classes in
        /// the event, and pairs each with its settings row for this event by RaceClassId. A class
        /// with no row gets false for each flag and 0 for each threshold and maximum.
        /// </summary>
        public Task<IEnumerable<Service.Contracts.ClassTyreLimitsInfo>> GetEventClassSettings(int eventId)
		{
			lock (_database.DbLock)
			{
				using (Instrument(() => $"{eventId}"))
				{
					using (var scope = _database.Database())
					{
						scope.BeginTransaction();
						var classes = _database.GetClasses(scope);
						var eventSettings = _database.GetAppSettings(scope);
						var clsSettings = scope.Fetch<EventClassSettings>("SELECT * FROM EventClassSettings Where EventId=@0", eventId);

						var ret = classes.Select(c =>
						{
							// If several settings rows share a RaceClassId, the first one fetched
							// is used.
							var sett = clsSettings.FirstOrDefault(s => s.RaceClassId == c.RaceClassId);
                            var limits = new Service.Contracts.ClassTyreLimitsInfo
                            {
                                Class = c.ToRaceClassInfo(),
                                IsRacing = sett?.IsRacing ?? false,
                                RestrictTyres = sett?.RestrictTyres ?? false,
                                RequireTyreType = sett?.RequireTyreType ?? false,
                                RecordWetTyres = sett?.RecordWetTyres ?? false,
                                RecordPracticeTyres = sett?.RecordPracticeTyres ?? false,
                                SlickTyreWarningThreshold = sett?.SlickTyreWarningThreshold ?? 0,
                                WetTyreWarningThreshold = sett?.WetTyreWarningThreshold ?? 0,
                                PracticeTyreWarningThreshold = sett?.PracticeTyreWarningThreshold ?? 0,
                                MaxTyresPerChamp = sett?.MaxTyresPerChamp ?? 0,
                                MaxFrontsPerChamp = sett?.MaxFrontsPerChamp ?? 0,
                                MaxRearsPerChamp = sett?.MaxRearsPerChamp ?? 0,
                                MaxWetTyresPerChamp = sett?.MaxWetTyresPerChamp ?? 0,
                                MaxWetFrontsPerChamp = sett?.MaxWetFrontsPerChamp ?? 0,
                                MaxWetRearsPerChamp = sett?.MaxWetRearsPerChamp ?? 0
                            };
                            limits.RestrictionGroupId = sett?.RestrictionGroupId ?? 0;
							return limits;
                        }).ToList();
						scope.CompleteTransaction();
						return Task.FromResult<IEnumerable<Service.Contracts.ClassTyreLimitsInfo>>(ret);
					}
				}
			}
		}

		/// <summary>
		/// Maps the single row from GetClassCounts into the same EventClassInfo shape that the
		/// event class list uses.
		/// </summary>
		public Task<Service.Contracts.EventClassInfo> GetClassCounts(int eventId, int raceClassId)
		{
			lock (_database.DbLock)
			{
				using (Instrument(() => $"{eventId}, {raceClassId}"))
				{
					var cls = _database.GetClassCounts(eventId, raceClassId);
					return Task.FromResult<Service.Contracts.EventClassInfo>(new Service.Contracts.EventClassInfo { ClassId = cls.RaceClassId, ClassCode = cls.RaceClassCode, ClassName = cls.RaceClassName, CompetitorCount = cls.CompetitorCount, ScannedCompetitorCount = cls.ScannedCompetitorCount, ScCompetitorCount = cls.ScCompetitorCount });
				}
			}
		}

		/// <summary>
		/// The catch logs and aborts before rethrowing, so the caller sees the original exception
		/// and no partial transaction is left open.
		/// </summary>
		public Task<IEnumerable<Service.Contracts.CompetitorInfo>> GetCompetitors(int eventId, DateTime fromDateTime)
		{
			lock (_database.DbLock)
			{
				using (Instrument(() => $"{eventId} {fromDateTime}"))
				{
					using (var scope = _database.Database())
					{
						try
						{
							scope.BeginTransaction();
							var ret = GetCompetitors(eventId, fromDateTime, scope);
							scope.CompleteTransaction();
							return Task.FromResult<IEnumerable<Service.Contracts.CompetitorInfo>>(ret);
						}
						catch (Exception ex)
						{
							_logger.Error("Error loading competitors", ex);
							scope.AbortTransaction();
							throw;
						}
					}
				}
			}
		}

		/// <summary>
		/// Selects the event's competitors whose LastUpdate is at or after fromDateTime, which is
		/// converted to UTC to match the DateTime.UtcNow stamps written by AddCompetitor and
		/// UpdateCompetitor. Each subquery counts AccountTyreHistory rows that are not
		/// Unregistered. For ItemType 1, bit 8 of TyreType splits the rows into NumberOfDryTyres
		/// (bit clear, e.g. TyreType 1) and NumberOfWetTyres (bit set, e.g. TyreType 9). The
		/// ItemType 4 count fills ScrutineeringCardScanned.
		/// </summary>
		private static IEnumerable<Service.Contracts.CompetitorInfo> GetCompetitors(int eventId, DateTime fromDateTime, PetaPoco.Database db)
		{
			var sql = $@"SELECT c.CompetitorId,cls.RaceClassId,c.TmsCompetitorId,c.OmsCustomerId,cls.RaceClassCode as ClassCode, cls.RaceClassName as ClassName, c.Name, c.Number, c.LicenceNumber, c.Nationality, c.PassBarcode, c.LastUpdate, c.IsRacing, c.IsMember,
(select count(*) from {DbTables.AccountTyreHistory} th WHERE th.ItemType=1 AND th.CompetitorId=c.CompetitorId AND th.Unregistered=0 AND (TyreType & 8) = 0) as NumberOfDryTyres,
(select count(*) from {DbTables.AccountTyreHistory} th WHERE th.ItemType=1 AND th.CompetitorId=c.CompetitorId AND th.Unregistered=0 AND (TyreType & 8) = 8) as NumberOfWetTyres,
(select count(*) from AccountTyreHistory th WHERE th.ItemType=4 AND th.CompetitorId=c.CompetitorId AND th.Unregistered=0) as ScrutineeringCardScanned
FROM {DbTables.Competitor} c JOIN {DbTables.RaceClass} cls on cls.RaceClassId=c.RaceClassId
WHERE c.EventId=@0 AND c.LastUpdate>=@1";

			// ToUniversalTime treats a DateTime of Unspecified kind as local time before
			// converting it.
			return db.Fetch<Service.Contracts.CompetitorInfo>(sql, eventId, fromDateTime.ToUniversalTime()).ToList();
		}

        /// <summary>
        /// The counts are the same as in the private GetCompetitors query, but rows are filtered by
        /// class rather than by LastUpdate. TmsCompetitorId and OmsCustomerId are not selected, so
        /// those properties keep their default values.
        /// </summary>
        public Task<IEnumerable<Service.Contracts.CompetitorInfo>> GetCompetitorsForClass(int eventId, int classId)
		{
            lock (_database.DbLock)
			{
                using (Instrument(() => $"{eventId} {classId}"))
				{
					using (var scope = _database.Database())
					{
						try
						{
							scope.BeginTransaction();
                            var sql = $@"SELECT c.CompetitorId,cls.RaceClassId,cls.RaceClassCode as ClassCode, cls.RaceClassName as ClassName, c.Name, c.Number, c.LicenceNumber, c.Nationality, c.PassBarcode, c.LastUpdate, c.IsRacing, c.IsMember,
(select count(*) from AccountTyreHistory th WHERE th.ItemType=1 AND th.CompetitorId=c.CompetitorId AND th.Unregistered=0 AND (TyreType & 8) = 0) as NumberOfDryTyres,
(select count(*) from AccountTyreHistory th WHERE th.ItemType=1 AND th.CompetitorId=c.CompetitorId AND th.Unregistered=0 AND (TyreType & 8) = 8) as NumberOfWetTyres,
(select count(*) from AccountTyreHistory th WHERE th.ItemType=4 AND th.CompetitorId=c.CompetitorId AND th.Unregistered=0) as ScrutineeringCardScanned
FROM Competitor c JOIN RaceClass cls on cls.RaceClassId=c.RaceClassId
WHERE c.EventId=@0 AND c.RaceClassId=@1";

							var ret = scope.Fetch<Service.Contracts.CompetitorInfo>(sql, eventId, classId).ToList();
							scope.CompleteTransaction();
							return Task.FromResult<IEnumerable<Service.Contracts.CompetitorInfo>>(ret);
						}
						catch (Exception ex)
						{
                            _logger.Error("Error getting competitors", ex);
							scope.AbortTransaction();
							throw;
						}
					}
				}
			}
		}

        public Task<Competitor> AddCompetitor(int eventId, int raceClassId, string number, string name, string licenceNumber, string passBarcode)
        {
			lock (_database.DbLock)
			{
				using (Instrument(() => $"{eventId} {raceClassId}, {number}, {name}"))
				{
					using (var scope = _database.Database())
					{
						try
						{
							scope.BeginTransaction();
                            // A null number is stored as an empty string and is otherwise trimmed,
                            // while a null licence or barcode becomes empty. Nationality, IsRacing
                            // and IsMember are fixed, and LastUpdate uses UTC so that a later
                            // GetCompetitors call picks the new row up.
                            var comp = new Competitor
                            {
                                EventId = eventId,
                                RaceClassId = raceClassId,
                                Number = (number ?? "").Trim(),
                                Name = name,
                                LicenceNumber = licenceNumber ?? string.Empty,
                                PassBarcode = passBarcode ?? string.Empty,
                                Nationality = "GB",
                                IsRacing = true,
                                IsMember = false,
                                LastUpdate = DateTime.UtcNow
                            };
							scope.Save(Data.DbTables.Competitor.Name, Data.DbTables.Competitor.PrimaryKey, comp);
							scope.CompleteTransaction();
                            // The change is announced only after the commit succeeds, so a failed
                            // insert sends no message.
                            _messenger.Send(new Messages.CompetitorsChanged());
							return Task.FromResult<Competitor>(comp);
						}
						catch (Exception ex)
						{
							_logger.Error("Error adding competitor " + number + " " + name + " " + licenceNumber, ex);
							scope.AbortTransaction();
							throw;
						}
					}
				}
			}
        }

        /// <summary>
        /// Works in two phases. Inside the lock, the competitor and all of its tyre history rows
        /// are updated in one transaction. After the lock is left, because C# does not allow await
        /// inside a lock body, the change is announced and the OMS calls are made. comp and
        /// tyreHist are declared outside the lock so that the second phase can use them.
        /// </summary>
        public async Task<Competitor> UpdateCompetitor(int competitorId, string newNumber, string newLicenceNumber, string newPassBarcode)
        {
            Competitor comp;
            List<AccountTyreHistory> tyreHist;
			lock (_database.DbLock)
			{
				using (Instrument(() => $"{competitorId}, {newNumber}"))
				{
					using (var scope = _database.Database())
					{
						try
						{
							scope.BeginTransaction();
                            comp = scope.SingleOrDefault<Competitor>("SELECT * FROM Competitor where CompetitorId=@0", competitorId);
                            if (comp == null)
                            {
                                // Thrown inside the try block, so a missing competitor is logged
                                // and the transaction is aborted like any other failure.
                                throw new Exception($"Competitor {competitorId} not found");
                            }
                            comp.Number = (newNumber ?? "").Trim();
                            // Unlike the number, the licence and barcode are stored exactly as
                            // passed, including null.
                            comp.LicenceNumber = newLicenceNumber;
                            comp.PassBarcode = newPassBarcode;
                            comp.LastUpdate = DateTime.UtcNow;
                            scope.Update(comp);

                            // Fetches every history row for the competitor, whatever its ItemType
                            // or Unregistered flag, and each one takes the new licence number and
                            // a fresh UTC LastUpdate.
                            tyreHist = scope.Fetch<AccountTyreHistory>("SELECT * FROM AccountTyreHistory WHERE CompetitorId=@0", competitorId).ToList();
                            foreach (var th in tyreHist)
                            {
                                th.LicenceNumber = newLicenceNumber;
                                th.LastUpdate = DateTime.UtcNow;
                                scope.Update("AccountTyreHistory", "TyreHistoryId", th);
                            }

							scope.CompleteTransaction();
						}
						catch (Exception ex)
						{
                            _logger.Error($"Error updating competitor {competitorId}", ex);
							scope.AbortTransaction();
							throw;
						}
					}
				}
			}
            _messenger.Send(new Messages.CompetitorsChanged());
            // Each row is mapped with the competitor's new number and sent one at a time. The
            // database commit has already happened, so an exception from UpdateTyre stops the
            // remaining rows from being sent and does not undo the stored changes.
            foreach (var th in tyreHist)
            {
                await _omsClient.UpdateTyre(MapTmsTyreInfo(th, comp.Number));
            }
            return comp;
		}

		#region Tyres

		/// <summary>
		/// Runs the competitor tyre lookup in a transaction. Any failure is logged, the transaction
		/// is aborted and the exception is rethrown. The list is returned only after the scope has
		/// been disposed.
		/// </summary>
		public Task<IEnumerable<Service.Contracts.TyreInfo>> GetCompetitorTyres(int competitorId)
		{
			lock (_database.DbLock)
			{
				using (Instrument(() => $"{competitorId}"))
				{

					List<Service.Contracts.TyreInfo> tyres;
					using (var scope = _database.Database())
					{
						try
						{
							scope.BeginTransaction();
                            tyres = GetCompetitorTyres(competitorId, scope);
							scope.CompleteTransaction();
						}
						catch (Exception ex)
						{
                            _logger.Error("Error getting competitor tyres", ex);
							scope.AbortTransaction();
							throw;
						}
					}
					return Task.FromResult<IEnumerable<Service.Contracts.TyreInfo>>(tyres);
				}
			}
		}

		#endregion
    }
}
