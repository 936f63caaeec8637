/*
 * Drives the app's shell, modules and screens, as resolved from its container, without WPF, and
 * checks what they store, show or refuse. Where a screen needs WPF parts, the test builds it
 * without its constructor or hands it one of the helpers at the end. OnOneThread and
 * OneThreadContext replay posted continuations one at a time on the test thread, and
 * ImmediateDispatcher runs Rx work where it is scheduled. Tests that race two loads, or a failing
 * lookup, take the posted callbacks from OneThreadContext's queue themselves so they can choose
 * the order.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.MicroKernel;
using Castle.Windsor.Diagnostics;
using ObriNo.Core.Comparers;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Core.UI;
using ObriNo.Scanning.Wpf.Infrastructure;
using ObriNo.Scanning.Wpf.Messages;
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Scanning.Wpf.Ui.Modules;
using ObriNo.Scanning.Wpf.Ui.Modules.Main;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent;
using ObriNo.Scanning.Wpf.Ui.Modules.Settings;
using ObriNo.Scanning.Wpf.Ui.Shell;
using Privenex.Licencing;
using Privenex.Updater;
using Xunit;

namespace ObriNo.Tests.Scanning
{
    /// <summary>
    /// The scanning app's UI rules that run without WPF, on view models resolved from the app's own
    /// installers over a new SQLite file, the OMS stand-in and the licence and update stand-in.
    /// </summary>
    public class ScanningUiTests
    {
        [Fact]
        public void TheContainerResolvesTheShellTheModulesAndTheScreens()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var container = app.Container;
                Assert.IsType<ShellViewModel>(container.Resolve<IShell>());
                // Resolving the shell twice gives the same instance, so it is registered as a
                // singleton.
                Assert.Same(container.Resolve<IShell>(), container.Resolve<IShell>());
                // Sorted by Order, there are exactly two modules: main first, then settings.
                Assert.Equal(new[] { typeof(MainModuleViewModel), typeof(SettingsModuleViewModel) },
                    container.ResolveAll<IModule>().OrderBy(m => m.Order).Select(m => m.GetType()));

                // The event screens subscribe when activated, so each must be a new one.
                foreach (var screen in new[]
                {
                    typeof(SelectEventViewModel), typeof(IImportEventSettingsViewModel), typeof(IImportFileViewModel),
                    typeof(MainHeaderViewModel), typeof(LogViewModel), typeof(AddCompetitorViewModel), typeof(ReRegisterItemsViewModel), typeof(EventClassSettingsViewModel),
                    typeof(SearchViewModel), typeof(ReportsViewModel)
                })
                {
                    Assert.NotSame(container.Resolve(screen), container.Resolve(screen));
                }
                // The reports screen lists exactly these two reports, in this order by name.
                Assert.Equal(new[] { "Scan log", "Restricted tyre usage" },
                    container.Resolve<ReportsViewModel>().Items.Select(r => r.Name));

                // Every component's constructor arguments are registered, WPF ones included.
                var host = (IDiagnosticsHost)container.Kernel.GetSubSystem(SubSystemConstants.DiagnosticsKey);
                // Windsor's potentially-misconfigured diagnostic lists components with
                // dependencies it cannot satisfy, so an empty result means every constructor
                // argument resolves.
                Assert.Empty(host.GetDiagnostic<IPotentiallyMisconfiguredComponentsDiagnostic>().Inspect());
            }
        }

        [Fact]
        public async Task TheLicenceCheckIsRefusedAndSoIsAnAccessCodeAndTheWebApiStaysDown()
        {
            using (var app = new ScanningApp(ui: true))
            {
                // The dispatcher and the dialog are WPF's; neither is used before a valid licence.
                var shell = new AppViewModel(app.Container.ResolveAll<IModule>(), null,
                    app.Container.Resolve<ILicenceServiceClient>(), app.Container.Resolve<IUpdateProcessor>(),
                    app.Container.Resolve<INetworkMonitor>(), NullLogger.Instance, null);

                await shell.RetryLicenceValidation();
                Assert.True(shell.IsLicenseInvalid);
                Assert.False(string.IsNullOrEmpty(shell.LicenseError));

                shell.AccessCode = "ABCD-1234";
                await shell.RedeemAccessCode();
                Assert.True(shell.ShowImportedLicenseInvalid);
                Assert.False(shell.ShowImportedLicenseValid);
                Assert.Contains("'ABCD-1234' is not valid", shell.AccessCodeError);
                Assert.True(shell.IsLicenseInvalid);

                // The scanners' web API starts only under a valid licence: nothing answers at its address.
                using (var http = new HttpClient())
                {
                    await Assert.ThrowsAsync<HttpRequestException>(() => http.GetAsync(app.WebUrl + "api/ping"));
                }
            }
        }

        [Fact]
        public void TheUpdateServerOffersTheNewestRelease()
        {
            using (var app = new ScanningApp(ui: true))
            {
                // IsReleaseAvailable returns a pair: whether a newer release exists, and that
                // release's details.
                var update = app.Container.Resolve<IUpdateProcessor>().IsReleaseAvailable();
                Assert.True(update.Item1);
                Assert.Equal("1.4.0", update.Item2.Version);
                // Only the date part of CreatedAt is compared, so the time of day the server sends
                // does not matter.
                Assert.Equal(new DateTime(2024, 3, 1), update.Item2.CreatedAt.Date);
            }
        }

        [Fact]
        public async Task AddingACompetitorNeedsANumberAndAName()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var evt = await app.ImportRound2();
                // The class settings are saved once with a no-op edit before the event's classes
                // are read.
                await app.SaveClassSettings(evt.EventId, c => { });
                var jr = (await app.Service.GetClasses(evt.EventId, true)).Single(c => c.ClassCode == "JR");
                var closed = false;
                var add = app.Container.Resolve<AddCompetitorViewModel>();

                // Initialize takes the class id, the event and a close callback; closed records
                // whether the screen asked to close.
                await add.Initialize(jr.ClassId, evt, () => closed = true);
                // The indexer returns a property's validation message, or null once the property
                // is valid; both fields fail before anything is entered.
                Assert.Equal("Please enter the driver's number", add["Number"]);
                Assert.Equal("Please enter the driver's name", add["Name"]);
                // A number made only of whitespace still counts as missing, so saving stays
                // disabled even though a name is given.
                add.Number = " ";
                add.Name = "Fay Hill";
                Assert.False(add.CanSaveChanges);

                add.Number = "99";
                Assert.Null(add["Number"]);
                Assert.True(add.CanSaveChanges);
                // Saving stores the competitor in the class and calls the close callback.
                await add.SaveChanges();
                Assert.True(closed);
                Assert.Contains(await app.Service.GetCompetitorsForClass(evt.EventId, jr.ClassId), c => c.Name == "Fay Hill" && c.Number == "99");
            }
        }

        [Fact]
        public async Task TheBulkTyreTypeChangeBlocksWetAndDry()
        {
            using (var app = new ScanningApp(ui: true))
            {
                // Recording wet and practice tyres is turned on in the app settings before the
                // import, which puts Wet and Practice in the list next to Dry.
                await app.Service.SaveSettings(app.Oms.BaseUri, app.Oms.Store.Token,
                    new TyreLimits { RecordWetTyres = true, RecordPracticeTyres = true }, Enumerable.Empty<AppItemSettings>());
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var closed = false;
                var change = app.Container.Resolve<ReRegisterItemsViewModel>();
                await change.Initialize(evt, () => closed = true);
                var types = change.PreviousTyreTypes.ToDictionary(t => t.TyreType);
                Assert.Equal("Dry, Wet, Practice", string.Join(", ", types.Keys));

                change.SelectedPreviousTyreType = types[TyreType.Wet];
                change.SelectedNewTyreType = types[TyreType.Dry];
                change.Reregister();
                // Wet to dry is refused with its own message.
                Assert.Equal("Cannot change a wet tyre to a dry tyre", change.ValidationMessage);
                change.SelectedPreviousTyreType = types[TyreType.Practice];
                change.SelectedNewTyreType = types[TyreType.Wet];
                change.Reregister();
                // Practice to wet gets the dry-to-wet message, so practice counts as a dry tyre
                // for this rule, and neither refusal opens the confirmation.
                Assert.Equal("Cannot change a dry tyre to a wet tyre", change.ValidationMessage);
                Assert.False(change.ShowConfirmation);

                change.SelectedPreviousTyreType = types[TyreType.Dry];
                change.SelectedNewTyreType = types[TyreType.Practice];
                change.Reregister();
                // Dry to practice passes the check and shows the confirmation; confirming then
                // closes the screen.
                Assert.True(change.ShowConfirmation);
                await change.Confirm();
                Assert.True(closed);
            }
        }

        [Fact]
        public async Task TheClassSettingsShowTheGeneralLimitsThatSaveKeepsWithoutTyrePositions()
        {
            using (var app = new ScanningApp(ui: true))
            {
                // RestrictTyres in the app-wide limits makes the class settings screen show the
                // general limits only.
                await app.Service.SaveSettings(app.Oms.BaseUri, app.Oms.Store.Token, new TyreLimits { RestrictTyres = true }, Enumerable.Empty<AppItemSettings>());
                var evt = await app.ImportRound2();
                // A maximum of 6 tyres per championship is stored on each class before the screen
                // loads them.
                await app.SaveClassSettings(evt.EventId, c => c.MaxTyresPerChamp = 6);
                var settings = app.Container.Resolve<EventClassSettingsViewModel>();
                await settings.Initialize(evt.EventId, () => { });
                Assert.True(settings.ShowGeneralRestrictions);
                Assert.False(settings.ShowSpecificRestrictions);

                await settings.Save();
                // Saving from the screen writes back the values it loaded, so each racing class
                // still holds 6.
                Assert.All((await app.Service.GetEventClassSettings(evt.EventId)).Where(c => c.IsRacing), c => Assert.Equal(6, c.MaxTyresPerChamp));
            }
        }

        [Fact]
        public async Task RegisteringATyreAgainFromTheCompetitorScreenBringsBackItsRow()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var cara = await app.Service.GetCompetitor((await app.Competitor(evt.EventId, "Cara Singh")).CompetitorId);
                // The screen's tyre list is a WPF collection view, which Mono lacks: the screen is made without its
                // constructor and given the app's service, the event and the competitor, as LoadCompetitor gives them.
                var screen = (CompetitorViewModel)FormatterServices.GetUninitializedObject(typeof(CompetitorViewModel));
                // The private fields are set by reflection because the constructor never ran on
                // the uninitialized object.
                const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(CompetitorViewModel).GetField("_service", field).SetValue(screen, app.Container.Resolve<IService>());
                typeof(CompetitorViewModel).GetField("_competitorInfo", field).SetValue(screen, cara);
                screen.Event = await app.Service.GetEvent(evt.EventId);
                screen.SelectedTyreLocation = new SelectionItem<TyreType> { Item = TyreType.Front };
                var oms = app.Oms.Store;

                // The barcode is set on the screen before each RegisterTyre, as a user would scan
                // it.
                screen.TyreBarcode = "MG400001";
                await screen.RegisterTyre();
                // Assert.Single returns the only history row for the barcode; its id is kept to
                // check that the later registration reuses it.
                var id = Assert.Single(await app.Service.GetAccountTyresForCompetitor(cara.CompetitorId, "MG400001")).TyreHistoryId;
                Assert.True(await ScanningApp.Eventually(() => (bool?)oms.Registration(id)?["unregistered"] == false));
                // Unregister as the screen's command does (its tyre rows are WPF's too).
                await app.Service.UnregisterTyre(evt.TmsEventId, "MG400001", cara.ClassCode, cara.CompetitorId, "Manual", null);
                Assert.True(await ScanningApp.Eventually(() => (bool?)oms.Registration(id)?["unregistered"] == true));
                screen.TyreBarcode = "MG400001";
                await screen.RegisterTyre();

                var row = Assert.Single(await app.Service.GetAccountTyresForCompetitor(cara.CompetitorId, "MG400001"));
                // Registering again must bring back the same history row, with the same id and no
                // longer unregistered, rather than add a second one.
                Assert.Equal((id, false), (row.TyreHistoryId, row.Unregistered));
                Assert.False((await app.Service.GetCompetitorTyres(cara.CompetitorId)).Single(t => t.Barcode == "MG400001").IsUnregistered);
                // The OMS record must switch back to registered as well.
                Assert.True(await ScanningApp.Eventually(() => (bool?)oms.Registration(id)?["unregistered"] == false));
            }
        }

        [Fact]
        public async Task ThePseudoClassesListUnscannedDriversAndMissingCardsInNumberOrder()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var ben = await app.Competitor(evt.EventId, "Ben Carter");
                // Ben is given a dry tyre, so he is no longer among the unscanned drivers.
                await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, ben, "MG200001", TyreType.Dry), "scanner-1");
                // The detail screen's tyre list is a WPF collection view, which Mono lacks: it is made without its
                // constructor, as no competitor is opened here; the rest come from the app's container.
                var detail = (CompetitorViewModel)FormatterServices.GetUninitializedObject(typeof(CompetitorViewModel));
                var competitors = new CompetitorsViewModel(app.Service, app.Messenger, detail,
                    app.Container.Resolve<AddCompetitorViewModel>(), app.Container.Resolve<ReRegisterItemsViewModel>(),
                    app.Container.Resolve<EventClassSettingsViewModel>());
                competitors.SetEvent(await app.Service.GetEvent(evt.EventId));

                // Activation watches the messages through WPF's dispatcher, which Mono lacks, then shows the cards
                // column as the settings say and builds the lists as Reload does when the settings overlay closes.
                competitors.ShowScColumn = true;
                // Reload runs through OnOneThread, so its lists are filled by continuations
                // replayed one at a time.
                OnOneThread(competitors.Reload);
                Assert.Equal(new[] { "Unscanned drivers", "Missing scrutineering cards" }, competitors.Classes.Take(2).Select(c => c.Name));
                // Three drivers have no scan and four have no card.
                Assert.Equal(new[] { 3, 4 }, competitors.Classes.Take(2).Select(c => c.CompetitorCount));
                // The unscanned-drivers pseudo class, id -1, is selected first.
                Assert.Equal(-1, competitors.SelectedClasse.ClassId);
                // Numbers in natural order: 5, 12, 44 (as text 12 would come first).
                Assert.Equal(new[] { "Cara Singh", "Amy Walker", "Dan Moss" }, competitors.Competitors.Select(c => c.Name));

                competitors.SelectedClasse = competitors.Classes[1];
                // Picking the second pseudo class, id -2, and reloading lists the four competitors
                // without cards, again in natural number order.
                OnOneThread(competitors.Reload);
                Assert.Equal(-2, competitors.SelectedClasse.ClassId);
                Assert.Equal(new[] { "5", "12", "27", "44" }, competitors.Competitors.Select(c => c.Number));
            }
        }

        [Fact]
        public async Task AClassPickedWhileAnEarlierPickLoadsKeepsItsOwnCompetitors()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                var detail = (CompetitorViewModel)FormatterServices.GetUninitializedObject(typeof(CompetitorViewModel));
                var competitors = new CompetitorsViewModel(app.Service, app.Messenger, detail,
                    app.Container.Resolve<AddCompetitorViewModel>(), app.Container.Resolve<ReRegisterItemsViewModel>(),
                    app.Container.Resolve<EventClassSettingsViewModel>());
                competitors.SetEvent(await app.Service.GetEvent(evt.EventId));
                // One full reload fills the class list before any class is picked.
                OnOneThread(competitors.Reload);
                var jr = competitors.Classes.Single(c => c.Code == "JR");
                var sx = competitors.Classes.Single(c => c.Code == "SX");

                // JR then SX picked quickly, the JR load ending last: each load's end is run as the dispatcher runs it.
                var context = new OneThreadContext();
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    competitors.SelectedClasse = jr;
                    // Setting the class starts that class's load, whose continuation is posted to
                    // the context instead of run; TryTake holds it, waiting up to 15 s.
                    Assert.True(context.Queue.TryTake(out var jrLoaded, 15000));
                    competitors.SelectedClasse = sx;
                    Assert.True(context.Queue.TryTake(out var sxLoaded, 15000));
                    sxLoaded.Item1(sxLoaded.Item2);
                    // SX's load is finished first and JR's last, so a screen that kept whichever
                    // result came last would show JR's competitors.
                    jrLoaded.Item1(jrLoaded.Item2);
                }
                finally
                {
                    // Clearing the context keeps the test's later awaits from posting to a queue
                    // that no one drains.
                    SynchronizationContext.SetSynchronizationContext(null);
                }
                // The list must still hold SX's numbers, the class picked last.
                Assert.Equal(new[] { "5", "44" }, competitors.Competitors.Select(c => c.Number));
            }
        }

        [Fact]
        public async Task AFailedSearchSaysSoAndClearsTheLastResults()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => { });
                // One registered tyre gives the first search a result that the failed search must
                // clear.
                await app.Service.RegisterTyre(evt.EventId, ScanningApp.Tyre(evt, await app.Competitor(evt.EventId, "Ben Carter"), "MG200001", TyreType.Dry), "scanner-1");
                var search = app.Container.Resolve<SearchViewModel>();
                search.SearchTerm = "MG200001";
                await search.Search();
                Assert.Single(search.SearchResults);

                // The store fails the next search.
                lock (app.Db.DbLock)
                using (var db = app.Db.Database())
                {
                    // The drop runs while holding the app's DbLock, so it cannot interleave with
                    // other database work that takes the same lock.
                    db.Execute("DROP TABLE TyreHistory");
                }
                await search.Search();

                Assert.Empty(search.SearchResults);
                Assert.False(search.ShowSearchResults);
                Assert.True(search.ShowNoResultsMessage);
                // The failure is reported through the no-results message, prefixed so the user can
                // tell it from an empty search.
                Assert.StartsWith("Search failed: ", search.NoResultsMessageText);
            }
        }

        [Fact]
        public async Task TheScannerListFollowsTheScannersAfterTheEventScreenIsActivatedAgain()
        {
            using (var app = new ScanningApp(web: true, ui: true))
            using (var http = new HttpClient { BaseAddress = new Uri(app.WebUrl) })
            {
                // The screen is built by hand with ImmediateDispatcher in place of the WPF
                // dispatcher.
                var status = new ConnectionStatusViewModel(app.Service, app.Messenger, new ImmediateDispatcher(), app.Container.Resolve<INetworkMonitor>());
                var screen = (IScreen)status;
                await screen.ActivateAsync(CancellationToken.None);
                await screen.DeactivateAsync(false, CancellationToken.None);
                // Activate, deactivate without closing, then activate again: the screen's
                // subscriptions must be back after the second activation.
                await screen.ActivateAsync(CancellationToken.None);

                // The deviceId header names the scanner to the web API; connecting and then
                // pinging should list it as connected.
                http.DefaultRequestHeaders.Add("deviceId", "dev-1");
                (await http.PostAsync("api/connectScanner", null)).EnsureSuccessStatusCode();
                (await http.GetAsync("api/ping")).EnsureSuccessStatusCode();

                var scanner = Assert.Single(status.Connections);
                Assert.Equal(("Scanner 1", "Connected"), (scanner.Name, scanner.Status));
                await screen.DeactivateAsync(true, CancellationToken.None);
            }
        }

        [Fact]
        public async Task APingThatTheStoreCannotLookUpLeavesTheScannerListAsItWas()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var status = new ConnectionStatusViewModel(app.Service, app.Messenger, new ImmediateDispatcher(), app.Container.Resolve<INetworkMonitor>());
                await ((IScreen)status).ActivateAsync(CancellationToken.None);
                lock (app.Db.DbLock)
                using (var db = app.Db.Database())
                {
                    // With the Scanner table gone, looking up the pinging device fails.
                    db.Execute("DROP TABLE Scanner");
                }

                // The lookup ends on the UI thread, as does what it posts there (a failure left to the dispatcher ends the app).
                var context = new OneThreadContext();
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    app.Messenger.Send(new PingReceived("dev-9"));
                    // The first take waits up to 15 s for the lookup's posted end; after that the
                    // wait is 0, so the loop runs whatever is already queued and then stops.
                    for (var wait = 15000; context.Queue.TryTake(out var next, wait); wait = 0)
                    {
                        next.Item1(next.Item2);
                    }
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(null);
                }
                // The failure leaves the list as it was, empty, instead of adding the device or
                // throwing out of a callback.
                Assert.Empty(status.Connections);
                await ((IScreen)status).DeactivateAsync(true, CancellationToken.None);
            }
        }

        /// <summary>
        /// Runs the work as on WPF's UI thread: each continuation on this thread, one after another (the screens
        /// start loads they do not await, whose lists would otherwise be filled at once on two threads).
        /// </summary>
        private static void OnOneThread(Func<Task> work)
        {
            // The caller's context is saved so that it can be restored even if the work throws.
            var previous = SynchronizationContext.Current;
            var context = new OneThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var task = work();
                // Completing the queue when the task ends stops the loop below; the continuation
                // runs on the default scheduler so it is not itself queued behind the loop that
                // waits for it.
                task.ContinueWith(_ => context.Queue.CompleteAdding(), TaskScheduler.Default);
                // Callbacks run in the order they were posted, each finishing before the next
                // starts, all on the test thread.
                foreach (var (callback, state) in context.Queue.GetConsumingEnumerable())
                {
                    callback(state);
                }
                // GetResult rethrows the work's failure once the queue has been drained.
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Collects posted continuations for the test thread to run; Send is not overridden, so the
        /// base class runs it at once on the caller's thread.
        /// </summary>
        private sealed class OneThreadContext : SynchronizationContext
        {
            public BlockingCollection<(SendOrPostCallback, object)> Queue { get; } = new BlockingCollection<(SendOrPostCallback, object)>();

            /// <summary>
            /// A continuation posted after the work ended is dropped, as the window would be gone.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                try
                {
                    // BlockingCollection's default store is a ConcurrentQueue, so posts run first
                    // in, first out; Add throws InvalidOperationException once CompleteAdding has
                    // been called, which is the drop.
                    Queue.Add((d, state));
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// The UI's dispatcher scheduler as on one thread: each message is handled where it is sent (Mono has no
        /// WPF dispatcher).
        /// </summary>
        private sealed class ImmediateDispatcher : IDispatcherScheduler
        {
            /// <summary>
            /// Each member forwards to Rx's immediate scheduler, which runs the action on the
            /// calling thread before returning and, given a due time, waits there first.
            /// </summary>
            public DateTimeOffset Now => Scheduler.Immediate.Now;

            public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) => Scheduler.Immediate.Schedule(state, action);

            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action) => Scheduler.Immediate.Schedule(state, dueTime, action);

            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) => Scheduler.Immediate.Schedule(state, dueTime, action);
        }

        [Fact]
        public void CompetitorNumbersSortNaturally()
        {
            var numbers = new[] { "10", "b7", "7A", null, "2", "007", "7", "B6", "100" };
            // Null sorts first and numbers by value, so 10 and 100 come after 7A; a letter suffix
            // follows its number, and values starting with a letter come last, with B6 before b7.
            Assert.Equal(new[] { null, "2", "007", "7", "7A", "10", "100", "B6", "b7" },
                numbers.OrderBy(n => n, new NumberComparer()));
        }
    }
}
