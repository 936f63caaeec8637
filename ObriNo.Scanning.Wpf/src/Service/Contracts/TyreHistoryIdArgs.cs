/*
 * Carries the id of a single tyre history entry.
 */
using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class TyreHistoryIdArgs
    {
        public Guid TyreHistoryId { get; set; }
    }
}
