/*
 * Turns an OMS event summary into an ImportEvent, joining its date with its start time.
 */
using System;
using System.Globalization;
using ObriNo.Scanning.Wpf.Models.Import;

namespace ObriNo.Scanning.Wpf.OmsInterface
{
    public class OmsImportMapper
    {
        public ImportEvent Map(OmsEventInfo e)
        {
            var startDate = e.Date;

            // The UTC suffix is literal; AssumeUniversal then converts the parsed time to local,
            // so 09:00 UTC reads 10:00 at UTC+1. Only its time of day is used.
            if (!DateTime.TryParseExact(e.StartTime, "yyyy-MM-dd HH:mm:ss UTC",
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var startTime))
            {
                // Just assume 10AM
                startTime = DateTime.Today.AddHours(10);
            }

            return new ImportEvent
            {
                ExternalId = e.Id,
                Date = startDate.Date.Add(startTime.TimeOfDay),
                Name = e.Name,
                Circuit = e.Venue == null ? string.Empty : e.Venue.Name
            };
        }
    }
}
