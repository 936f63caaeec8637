using System;
using System.Threading.Tasks;

namespace Privenex.Updater
{
    public interface IUpdateProcessor
    {
        /// <summary>
        /// Asks the update server now: true with the newest release when it is newer than the running version.
        /// </summary>
        Tuple<bool, Release> IsReleaseAvailable();

        /// <summary>
        /// Starts the updater program for the release; the caller then closes the app.
        /// </summary>
        void InstallUpdate(Release release, string updaterPath);

        /// <summary>
        /// Asks the update server for its releases and keeps the newest newer one; unless forced, not again once
        /// one is known.
        /// </summary>
        Task CheckForUpdates(bool force);
    }
}
