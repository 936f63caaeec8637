/*
 * Client for the external system: it finds and imports events and tyres, either online or from a
 * file, and registers, updates or deletes tyre usage. Every member is asynchronous except
 * UpdateTyreInTransaction and IsConfigured. UpdateTyreInTransaction takes the caller's PetaPoco
 * Database so the update shares that connection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Models.Import;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.OmsInterface
{
    public interface IOmsClient
    {
        Task<IEnumerable<ImportEvent>> FindEvents(System.DateTime from, System.DateTime to);

        Task<OmsEventWrapper> ImportEvent(int omsEventId);

        Task<OmsTyresWrapper> ImportEventTyres(int omsEventId);

        Task<OmsEventWrapper> ImportEventFromFile(string filePath);

        Task RegisterTyre(OmsTyreInfo tyreHistory);

        Task UpdateTyre(OmsTyreInfo tyreHistory);

        void UpdateTyreInTransaction(OmsTyreInfo tyreHistory, Database db);

        Task RegisterTyres(IEnumerable<OmsTyreInfo> tyreHistories);

        Task DeleteTyre(System.Guid tyreHistoryId, ItemType tyreItemType);

        bool IsConfigured();
    }
}
