/*
 * Each test builds a ScanningApp with its UI installers, resolves a view model from its container
 * and drives it as the screen would, often after breaking the SQLite store by renaming a table.
 * The assertions then read back what the service stored, whether a task finished or faulted, and
 * which overlay, flag or error text the view model shows. A renamed table stays renamed until the
 * app is disposed, unless the test renames it back itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ObriNo.Scanning.Wpf.Service.Contracts;
using ObriNo.Scanning.Wpf.Ui.Modules;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.Event;
using ObriNo.Scanning.Wpf.Ui.Modules.Main.SelectEvent;
using ObriNo.Scanning.Wpf.Ui.Modules.Settings;
using Xunit;

namespace ObriNo.Tests.Scanning
{
    /// <summary>
    /// Faults in the UI's view models that the jobs rest on: what they save, which event they open and what the
    /// screen shows after an error, on view models from the app's own installers.
    /// </summary>
    public class ScanningUiFaultTests
    {
        [Fact]
        public async Task SavingAnEventsClassSettingsKeepsItsRestrictionGroup()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var evt = await app.ImportRound2();
                await app.SaveClassSettings(evt.EventId, c => c.RestrictTyres = true);
                // The event is given its restriction group before the screen loads, so Save has to
                // write that group back onto every racing class rather than drop it.
                var group = await app.Service.GetRestrictionGroupIdAsync(evt.EventId, true);
                await app.Service.UpdateRestrictionGroupIdForEvent(evt.EventId, group);

                var settings = app.Container.Resolve<EventClassSettingsViewModel>();
                await settings.Initialize(evt.EventId, () => { });
                await settings.Save();

                // The screen raises its restart-scanners message once the save has gone through.
                Assert.True(settings.ShowRestartScannersMessage);
                Assert.All((await app.Service.GetEventClassSettings(evt.EventId)).Where(c => c.IsRacing),
                    c => Assert.Equal(group, c.RestrictionGroupId));
            }
        }

        [Fact]
        public async Task ASettingsStepWhoseRestrictionGroupsFailToLoadFailsRatherThanWaitingForever()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var evt = await app.ImportRound2();
                var step = app.Container.Resolve<IImportEventSettingsViewModel>();
                using (var db = app.Db.Database())
                {
                    // Renaming the Event table makes reads of it fail, so the step's load of
                    // restriction groups faults.
                    db.Execute("ALTER TABLE Event RENAME TO EventAside");
                }

                // Show is not awaited here, so a hang becomes a task that never finishes rather
                // than a stuck test.
                var show = step.Show(evt);

                // Task.WhenAny returns whichever task ends first; if the 15 s delay wins, the step
                // went on waiting on a load that had already failed.
                Assert.Same(show, await Task.WhenAny(show, Task.Delay(15000)));
                // Finishing is not enough: the fault must reach the caller rather than be turned
                // into a normal end.
                Assert.True(show.IsFaulted);
            }
        }

        [Fact]
        public async Task AnImportedEventOpensWithTheLimitsChosenInItsSettingsStep()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var select = app.Container.Resolve<SelectEventViewModel>();
                // FirstAsync().ToTask() subscribes at once, so the event raised when the import
                // ends is caught even though it is awaited later.
                var opened = select.EventSelected.FirstAsync().ToTask();
                select.ImportFromDate = new DateTime(2026, 1, 1);
                select.ImportToDate = new DateTime(2026, 12, 31);
                Assert.True(await ScanningApp.Eventually(() => select.OnlineEvents.ToList().Any(e => e.OmsEventId == 502)));

                // The import is started but not awaited, because it pauses on the settings step
                // that the test finishes below.
                var importing = select.OnlineEvents.ToList().First(e => e.OmsEventId == 502).Import();
                var step = (ImportEventSettingsViewModel)select.ImportEventSettings;
                Assert.True(await ScanningApp.Eventually(() => step.ShowEventSettingsPanel));
                step.ApplyRestrictionsForThisEvent = true;
                // Choosing to apply restrictions and finishing the step lets the import go on, so
                // the opened event must carry a RestrictTyres limit for each of its classes.
                await step.Finish();
                await importing;

                var evt = await opened;
                Assert.Equal(502, evt.TmsEventId);
                Assert.NotEmpty(evt.ClassTyreLimits);
                Assert.All(evt.ClassTyreLimits.Values, l => Assert.True(l.RestrictTyres));
            }
        }

        [Fact]
        public async Task AFailedFileImportClosesTheOverlayAndSaysSo()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var select = app.Container.Resolve<SelectEventViewModel>();
                // ImportFromFile opens the file overlay and waits on it, so it is awaited only
                // after the file step has run.
                var importing = select.ImportFromFile();
                Assert.True(select.ShowFileImportOverlay);

                var file = (ImportFileViewModel)select.FileImport;
                file.FilePath = Path.Combine(app.Folder, "broken.json");
                // Text that is not valid JSON makes the import fail after the file has been
                // chosen.
                File.WriteAllText(file.FilePath, "{ not an event");
                await file.Import();
                await importing;

                // After the failure both overlays must be closed and the error text set, so the
                // user is not left behind an overlay.
                Assert.False(select.ShowFileImportOverlay);
                Assert.False(select.ShowImportingOverlay);
                Assert.False(string.IsNullOrEmpty(select.ImportError));
            }
        }

        [Fact]
        public async Task ChangingBothImportDatesListsTheLaterRangesEventsOnce()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var select = app.Container.Resolve<SelectEventViewModel>();
                // The to date is set first and the from date second; each change can start a load,
                // and only the later range's result may remain.
                select.ImportToDate = new DateTime(2026, 12, 31);
                select.ImportFromDate = new DateTime(2026, 5, 1);

                Assert.True(await ScanningApp.Eventually(() => !select.LoadingOmsEvents));
                // Exactly one entry, 502: neither the first range's events nor a second copy from
                // an overlapping load may be left in the list.
                Assert.Equal(new[] { 502 }, select.OnlineEvents.Select(e => e.OmsEventId));
            }
        }

        [Fact]
        public async Task AFileImportCannotBeStartedAgainWhileItRuns()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var select = app.Container.Resolve<SelectEventViewModel>();
                // The returned task is discarded; only the file step's own Import is awaited.
                _ = select.ImportFromFile();
                var file = (ImportFileViewModel)select.FileImport;
                file.FilePath = Path.Combine(app.Folder, "round1.json");
                File.WriteAllText(file.FilePath, app.Oms.Store.EventDetails(501).ToString());

                var import = file.Import();
                // CanImport is read after Import starts but before it is awaited, so it must turn
                // false as soon as the import begins.
                Assert.False(file.CanImport);
                await import;
            }
        }

        [Fact]
        public async Task TheSettingsScreenShowsTheLoadedSettings()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var settings = (SettingsModuleViewModel)app.Container.ResolveAll<IModule>().Single(m => m.Name == "Settings");
                var changed = new List<string>();
                settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

                await ((IActivate)settings).ActivateAsync(CancellationToken.None);

                Assert.Equal(app.Oms.BaseUri, settings.ImportUrl);
                // Activation must raise PropertyChanged for ImportUrl, either by name or with an
                // empty name that means every property; otherwise a bound field would keep its old
                // text.
                Assert.Contains(changed, name => string.IsNullOrEmpty(name) || name == nameof(settings.ImportUrl));
            }
        }

        [Fact]
        public async Task AFailedSettingsLoadSavesNothingOverTheStoredSettings()
        {
            using (var app = new ScanningApp(ui: true))
            {
                var settings = (SettingsModuleViewModel)app.Container.ResolveAll<IModule>().Single(m => m.Name == "Settings");
                using (var db = app.Db.Database())
                {
                    // The settings table is hidden only while the screen activates, so the load
                    // fails but any later save would reach a working table.
                    db.Execute("ALTER TABLE AppItemSettings RENAME TO AppItemSettingsAside");
                    await ((IActivate)settings).ActivateAsync(CancellationToken.None);
                    db.Execute("ALTER TABLE AppItemSettingsAside RENAME TO AppItemSettings");
                }
                Assert.False(string.IsNullOrEmpty(settings.Error));

                settings.ImportToken = "another-token";
                // Editing a field after the failed load could trigger a save; the delay gives any
                // such save time to run before the stored URL is checked.
                await Task.Delay(1500);

                // The stored OMS URL is still the one the app was set up with, so nothing from the
                // failed load was written over it.
                Assert.Equal(app.Oms.BaseUri, (await app.Service.GetAppSettings()).OmsBaseUri);
            }
        }
    }
}
