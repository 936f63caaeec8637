/*
 * Disposable network monitor that publishes found public adapters as an observable, lists private
 * networks and opens system network settings.
 */
using System;
using System.Collections.Generic;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    public interface INetworkMonitor : IDisposable
    {
        IObservable<List<NetworkAdapter>> PublicNetworksFound { get; }

        void Initialize();

        void LaunchControlPanelNetworkSettings();

        void LaunchWindows10NetworkSettings(NetworkAdapter network);

        List<NetworkAdapter> FindPrivateNetworks();
    }
}
