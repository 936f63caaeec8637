using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    /// <summary>
    /// Records when the tyre was unregistered; a scanner that leaves the time out gets the current time.
    /// </summary>
    public class UnregisterTyreArgs : TyreHistoryIdArgs
    {
        public DateTime? UnregisteredTimestamp { get; set; }
    }

    /// <summary>
    /// New tyre type for an existing history entry.
    /// </summary>
    public class ChangeTyreTypeArgs : TyreHistoryIdArgs
    {
        public Models.TyreType TyreType { get; set; }
    }
}
