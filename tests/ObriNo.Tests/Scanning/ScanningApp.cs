using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Castle.Windsor;
using ObriNo.Core;
using ObriNo.Core.Data;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Scanning.Wpf.Data;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.OmsInterface;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Scanning.Wpf.Web;
using OmsServer;

namespace ObriNo.Tests.Scanning
{
    /// <summary>
    /// The scanning app's service layer joined as the app joins it: Db over the script runner on a
    /// new SQLite file, OmsClient pointed (through the settings) at an OMS stand-in started on a
    /// free loopback port, one messenger shared by both. With web, the app's own installer builds
    /// them in a container and its web API is started on a free loopback port (WebUrl). With ui, the
    /// container also holds the app's UI installer, its licence and update servers being a stand-in
    /// started on a free loopback port (Privenex).
    /// </summary>
    public sealed class ScanningApp : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "obrino-scanning-" + Guid.NewGuid().ToString("N"));

        public ScanningApp(bool web = false, bool ui = false)
        {
            var seed = Path.Combine(Path.GetDirectoryName(typeof(ScanningApp).Assembly.Location), "oms-seed.json");
            Oms = new OmsHttpServer(OmsStore.FromFile(seed), FreePort.Next());
            Oms.Start();

            var databaseFile = Path.Combine(_folder, "scanning.db");
            if (web || ui)
            {
                WebUrl = $"http://127.0.0.1:{FreePort.Next()}/";
                Container = new WindsorContainer().Install(new ScanningInstaller(databaseFile, WebUrl));
                if (ui)
                {
                    var port = FreePort.Next();
                    var releases = Path.Combine(Path.GetDirectoryName(typeof(ScanningApp).Assembly.Location), "releases.json");
                    Privenex = new PrivenexServer.Server(port, releases);
                    Privenex.Start();
                    Container.Install(new UiInstaller($"http://127.0.0.1:{port}/", $"http://127.0.0.1:{port}/", _folder));
                }
                Db = (Db)Container.Resolve<IDb>();
                Messenger = (Messenger)Container.Resolve<IMessenger>();
                OmsClient = (OmsClient)Container.Resolve<IOmsClient>();
                Service = (ServiceImpl)Container.Resolve<IService>();
                if (web)
                {
                    Container.Resolve<WebHost>().Start();
                }
            }
            else
            {
                Db = new Db(new DbScriptRunner(databaseFile));
                Db.PrepareDb();
                Messenger = new Messenger();
                OmsClient = new OmsClient(NullLogger.Instance, Db, Messenger);
                Service = new ServiceImpl(Db, OmsClient, Messenger, NullLogger.Instance);
            }

            Service.SaveSettings(Oms.BaseUri, Oms.Store.Token, new TyreLimits(), Enumerable.Empty<AppItemSettings>()).Wait();
        }

        public OmsHttpServer Oms { get; }
        public Db Db { get; }
        public Messenger Messenger { get; }
        public OmsClient OmsClient { get; }
        public ServiceImpl Service { get; }

        public IWindsorContainer Container { get; }

        public PrivenexServer.Server Privenex { get; }

        public string WebUrl { get; }

        public string Folder => _folder;

        /// <summary>
        /// Imports the stand-in's round 2 (OMS event 502) and makes it the current event.
        /// </summary>
        public Task<EventInfo> ImportRound2()
        {
            return Service.ImportEvent(502);
        }

        /// <summary>
        /// Saves every class of the event as racing, with the given changes, as the import's
        /// settings step does.
        /// </summary>
        public async Task SaveClassSettings(int eventId, Action<ClassTyreLimitsInfo> change)
        {
            var settings = (await Service.GetEventClassSettings(eventId)).ToList();
            foreach (var cls in settings)
            {
                cls.IsRacing = true;
                change(cls);
            }
            await Service.SaveEventClassSettings(eventId, settings);
        }

        public async Task<CompetitorInfo> Competitor(int eventId, string name)
        {
            return (await Service.GetCompetitors(eventId, DateTime.MinValue)).Single(c => c.Name == name);
        }

        /// <summary>
        /// A tyre as a scanner sends it to be registered.
        /// </summary>
        public static AccountTyreHistoryInfo Tyre(EventInfo evt, CompetitorInfo competitor, string barcode, TyreType tyreType, bool restricted = false)
        {
            return new AccountTyreHistoryInfo
            {
                TyreHistoryId = Guid.NewGuid(),
                DeviceId = "scanner-1",
                CreatedTimestamp = DateTime.UtcNow,
                TmsEventId = evt.TmsEventId,
                ItemType = ItemType.Tyre,
                Barcode = barcode,
                ClassCode = competitor.ClassCode,
                TyreType = tyreType,
                CompetitorId = competitor.CompetitorId,
                CompetitorName = competitor.Name,
                Restricted = restricted
            };
        }

        /// <summary>
        /// Waits until the condition holds, for at most 15 s.
        /// </summary>
        public static async Task<bool> Eventually(Func<bool> condition)
        {
            for (var i = 0; i < 150; i++)
            {
                if (condition())
                {
                    return true;
                }
                await Task.Delay(100);
            }
            return condition();
        }

        public void Dispose()
        {
            Container?.Dispose();
            Privenex?.Dispose();
            Oms.Dispose();
            lock (Db.DbLock)
            {
                try
                {
                    Directory.Delete(_folder, true);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
