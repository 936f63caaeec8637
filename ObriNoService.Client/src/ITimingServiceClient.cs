using System;
using System.Threading.Tasks;
using ObriNo.Core.Enums;
using ObriNoService.Contracts.Command;
using ObriNoService.Contracts.Command.Import;
using ObriNoService.Contracts.Dto.Import;
using ObriNoService.Contracts.Notification;
using EventTemplateArgs = ObriNoService.Contracts.Dto.Template.EventTemplateArgs;

namespace ObriNoService.Client
{
    /// <summary>
    /// A connection to the timing service: its commands, and the notifications it pushes.
    /// </summary>
    public interface ITimingServiceClient : IDisposable
    {
        /// <summary>
        /// True when a connection is made, false when it is lost.
        /// </summary>
        IObservable<bool> ConnectionStateChanged { get; }

        IObservable<ActiveSessionChanged> SessionChanged { get; }

        IObservable<SessionResultChanged> SessionResultChanged { get; }

        IDriverNotificationClient DriverNotification { get; }

        IImportClient Import { get; }

        /// <summary>
        /// Connects to "host" or "host:port"; false when no connection is made within the time.
        /// </summary>
        Task<bool> ConnectTo(string host, int timeoutMilliseconds);

        /// <summary>
        /// Has the service send its current state (the active session) again.
        /// </summary>
        Task Resynchronize();

        Task<GetSessionCompetitorsArgs.Response> GetSessionCompetitors(int sessionId);

        Task<GetEventTemplatesArgs.Response> GetEventTemplates();

        Task<GetTracksArgs.Response> GetTracks(bool includeArchived = false);

        Task<GetRaceClassesArgs.Response> GetRaceClasses(bool includeArchived = false);

        Task<GetChampionshipsArgs.Response> GetChampionships();

        Task<GetPromotersArgs.Response> GetPromoters();

        Task<GetPointSchemesArgs.Response> GetPointSchemes(bool includeArchived);

        Task<GetKartsArgs.Response> GetKarts(bool includeArchived, bool availableOnly);

        Task<CreateEventArgs.Response> CreateEvent(string eventName, EventTemplateArgs template, ImportEventDetailsInfo? booking);

        Task<CreateGrandPrixArgs.Response> CreateGrandPrix(string eventName, DateTime eventStart, int trackId, int raceClassId,
            int numberOfDrivers, KartAssignmentType kartAssignmentType, bool useSameKartForWholeEvent,
            NumberDisplayMode numberDisplayMode, bool useTxMap, GrandPrixPracticeSettings practice,
            GrandPrixHeatSettings heats, GrandPrixFinalSettings finals, string? externalEventBookingId,
            Guid? importId, bool publishResults);
    }

    /// <summary>
    /// Notifications to competitors of a session.
    /// </summary>
    public interface IDriverNotificationClient
    {
        Task<AddDriverNotificationArgs.Response> AddDriverNotification(int sessionId, int raceCompetitorId, string competitorNumber,
            string message, DriverNotificationType notificationType, bool isCancelled);

        Task<AddNotificationFlagArgs.Response> AddNotificationFlag(int sessionId, DriverNotificationType notificationType);
    }

    /// <summary>
    /// Loading external bookings into the timing service.
    /// </summary>
    public interface IImportClient
    {
        Task<LoadEventArgs.Response> LoadEvent(int promoterId, string bookingId, DateTime eventDate);

        Task<LoadCachedEventArgs.Response> LoadCachedEvent(int promoterId, Guid importId);
    }
}
