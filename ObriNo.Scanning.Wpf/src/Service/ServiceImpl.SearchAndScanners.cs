/*
 * Serves tyre-history searches and scanner registration from the shared database. Every public
 * method takes the shared database lock, opens an instrumentation scope and a database connection,
 * does its work synchronously and returns an already-completed task. Search, GetScanner and
 * ConnectScanner run inside a transaction and log, abort and rethrow on failure. GetDeviceName and
 * GetScanLog instead log a warning and return a fallback value. The three scanner methods look
 * devices up through FindScanner, and ConnectScanner treats a null from it as an unregistered
 * device.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObriNo.Core.Infrastructure;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Service.Contracts;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.Service
{
    public partial class ServiceImpl : IService
    {
        /// <summary>
        /// Rows from AccountTyreHistory are added first and rows from TyreHistory after them, with
        /// no re-sort across the two tables. A searchOn value that matches neither case adds no
        /// rows from either table.
        /// </summary>
        public Task<IEnumerable<SearchResultInfo>> Search(string term, SearchOn searchOn)
        {
            var result = new List<SearchResultInfo>();

            // The lock is held for the whole method, so these calls run one at a time with every
            // other method that locks DbLock.
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{term} {searchOn}", "Search"))
                {
                    using (var db = _database.Database())
                    {

                        // Both table queries share one transaction, which is completed only after
                        // both have run.
                        db.BeginTransaction();
                        try
                        {
                            // Search on new table history
                            var sql = new StringBuilder("select t.TyreHistoryId, t.DeviceId, t.CreatedTimestamp, t.ItemType, t.Barcode, t.ClassCode, t.LicenceNumber, t.TyreType, t.CompetitorId, t.OmsCustomerId, ");
                            sql.Append("t.CompetitorName, t.LastUpdate, t.Restricted, t.RestrictionGroupId, t.Unregistered, t.UnregisteredTimestamp, ");
                            sql.Append("e.EventDate, e.EventName, e.EventVenue, 1 as AccountEntry ");
                            sql.Append("FROM AccountTyreHistory t JOIN Event e on e.TmsEventId = t.TmsEventId ");

                            switch (searchOn)
                            {
                                case SearchOn.Barcode:
                                    // Both sides are lower-cased, so a barcode matches whole and
                                    // regardless of case, newest first.
                                    sql.Append("WHERE lower(t.Barcode)=lower(@0) order by CreatedTimestamp DESC");
                                    result.AddRange(db.Fetch<SearchResultInfo>(sql.ToString(), term));
                                    break;

                                case SearchOn.Competitor:
                                    // The term is split on spaces and each word becomes a
                                    // positional LIKE parameter. For example, "jo sm" gives
                                    // lower(t.CompetitorName) LIKE @0 AND ... LIKE @1 with the
                                    // arguments "%jo%" and "%sm%".
                                    var terms = term.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    sql.Append("WHERE ");
                                    sql.Append(string.Join(" AND ", terms.Where(t => !string.IsNullOrWhiteSpace(t)).Select((t, ix) => $"lower(t.CompetitorName) LIKE @{ix}")));
                                    sql.Append(" ORDER BY lower(t.CompetitorName), t.CreatedTimestamp DESC");
                                    var history = db.Fetch<SearchResultInfo>(sql.ToString(), terms.Select(t => $"%{t.ToLower()}%").Cast<object>().ToArray());

                                    // Filter out names that don't match
                                    result.AddRange(history.Where(x =>
                                    {
                                        // A single word keeps every LIKE match. With two or more
                                        // words, the name's first word must start with the first
                                        // search word, and some later word must start with any
                                        // search word. For "jo sm", "John Smith" is kept, but "Tom
                                        // Jones Smith" is dropped even though the SQL matched it.
                                        if (terms.Length < 2) return true;
                                        var nps = x.CompetitorName.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        // A name made only of spaces has no words to compare, so
                                        // it is dropped.
                                        if (nps.Length == 0) return false;
                                        return nps[0].StartsWith(terms[0]) && nps.Skip(1).Any(np => terms.Any(np.StartsWith));
                                    }));
                                    break;
                            }

                            // Search on old table tyreHistory
                            var sql2 = new StringBuilder("select t.TyreHistoryId, '' as DeviceId, e.eventDate as CreatedTimestamp, t.ItemType, t.Barcode, t.ClassCode, '' as LicenceNumber, t.TyreType, ");
                            // The legacy table lacks the device, licence, competitor and
                            // restriction columns. Constants fill them so the same
                            // SearchResultInfo mapping works. CreatedTimestamp takes the event
                            // date, and AccountEntry 0 marks these as legacy rows.
                            sql2.Append("0 as CompetitorId, 0 as OmsCustomerId, t.CompetitorName, t.LastUpdate, 0 as Restricted, 0 as RestrictionGroupId, 0 as Unregistered, ");
                            sql2.Append("e.EventDate, e.EventName, e.EventVenue, 0 as AccountEntry ");
                            sql2.Append("FROM TyreHistory t JOIN Event e on e.TmsEventId = t.TmsEventId ");

                            switch (searchOn)
                            {
                                case SearchOn.Barcode:
                                    // With no creation timestamp in this table, rows are ordered
                                    // by event date instead.
                                    sql2.Append("WHERE lower(t.Barcode)=lower(@0) order by e.EventDate DESC");
                                    result.AddRange(db.Fetch<SearchResultInfo>(sql2.ToString(), term));
                                    break;

                                case SearchOn.Competitor:
                                    // Same word splitting and parameter numbering as the
                                    // account-table search above.
                                    var terms = term.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                    sql2.Append("WHERE ");
                                    sql2.Append(string.Join(" AND ", terms.Where(t => !string.IsNullOrWhiteSpace(t)).Select((t, ix) => $"lower(t.CompetitorName) LIKE @{ix}")));
                                    sql2.Append(" ORDER BY lower(t.CompetitorName), e.EventDate DESC");
                                    var history = db.Fetch<SearchResultInfo>(sql2.ToString(), terms.Select(t => $"%{t.ToLower()}%").Cast<object>().ToArray());

                                    // Filter out names that don't match
                                    result.AddRange(history.Where(x =>
                                    {
                                        // Same first-word and later-word prefix filter as the
                                        // account-table results.
                                        if (terms.Length < 2) return true;
                                        var nps = x.CompetitorName.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                        if (nps.Length == 0) return false;
                                        return nps[0].StartsWith(terms[0]) && nps.Skip(1).Any(np => terms.Any(np.StartsWith));
                                    }));
                                    break;
                            }
                            db.CompleteTransaction();
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Error getting tyre history", ex);
                            // Abort before rethrowing so the caller sees the failure, and no
                            // partial result is returned.
                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
            }

            return Task.FromResult(result ?? Enumerable.Empty<SearchResultInfo>());
        }

        /// <summary>
        /// Whatever FindScanner yields is returned as is, including null for a device it does not
        /// find.
        /// </summary>
        public Task<ScannerInfo> GetScanner(string deviceId)
        {
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{deviceId}", "GetScanner"))
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();
                            var scanner = FindScanner(db, deviceId);
                            db.CompleteTransaction();

                            return Task.FromResult(scanner);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Error getting scanner", ex);
                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a device, inserting a new Scanner row if none exists or refreshing
        /// LastConnected if it does, all in one transaction.
        /// </summary>
        public Task<ScannerInfo> ConnectScanner(string deviceId)
        {
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{deviceId}", "ConnectScanner"))
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            db.BeginTransaction();
                            var scanner = FindScanner(db, deviceId);
                            if (scanner == null)
                            {
                                // The default display number is one more than the highest
                                // ScannerId. An empty table returns NULL, giving "Scanner 1", and
                                // a maximum of 4 gives "Scanner 5".
                                var max = db.ExecuteScalar<object>("SELECT Max(ScannerId) From Scanner", new object[0]);
                                var next = max == null || max is DBNull ? 1 : Convert.ToInt32(max) + 1;

                                scanner = new ScannerInfo
                                {
                                    DeviceId = deviceId,
                                    Name = $"Scanner {next}",
                                    Created = DateTime.UtcNow,
                                    LastConnected = DateTime.UtcNow
                                };

                                // Passing true asks PetaPoco to let the database generate
                                // ScannerId and return it, and that key is copied onto the
                                // returned object.
                                var r = db.Insert("Scanner", "ScannerId", true, scanner);
                                scanner.ScannerId = Convert.ToInt32(r);
                            }
                            else
                            {
                                // Only LastConnected is written, through an anonymous object keyed
                                // by ScannerId. The returned scanner still carries the
                                // LastConnected value that was read before this update.
                                db.Update("Scanner", "ScannerId", new { scanner.ScannerId, LastConnected = DateTime.UtcNow });
                            }

                            db.CompleteTransaction();
                            return Task.FromResult(scanner);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error("Error connecting scanner", ex);
                            db.AbortTransaction();
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs without a transaction. Falls back to the raw deviceId when no scanner matches or
        /// the lookup throws, so callers always get some label.
        /// </summary>
        public Task<string> GetDeviceName(string deviceId)
        {
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{deviceId}", "GetDeviceName"))
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            var scanner = FindScanner(db, deviceId);
                            return Task.FromResult(scanner == null ? deviceId : scanner.Name);
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn($"Unable to get name for scanner {deviceId}", ex);
                            return Task.FromResult(deviceId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both dates are inclusive because of BETWEEN. The LEFT JOIN keeps log rows whose
        /// ScannerId matches no Scanner.DeviceId, leaving ScannerName null. Any failure yields an
        /// empty sequence rather than an exception.
        /// </summary>
        public Task<IEnumerable<ScanLogInfo>> GetScanLog(DateTime fromDate, DateTime toDate)
        {
            lock (_database.DbLock)
            {
                using (Instrument(() => $"{fromDate} {toDate}", "GetScanLog"))
                {
                    using (var db = _database.Database())
                    {
                        try
                        {
                            // Fetch builds a full list before the connection is disposed, so the
                            // returned sequence does not depend on the open database.
                            return Task.FromResult(db.Fetch<ScanLogInfo>("SELECT sl.*, sc.Name as ScannerName FROM ScanLog sl LEFT OUTER JOIN Scanner sc on sc.DeviceId = sl.ScannerId WHERE sl.ScanTime BETWEEN @0 AND @1 ORDER BY sl.ScanTime DESC", fromDate, toDate).AsEnumerable());
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn($"Unable to get scan log ({fromDate}, {toDate})", ex);
                            return Task.FromResult(Enumerable.Empty<ScanLogInfo>());
                        }
                    }

                }
            }
        }
    }
}
