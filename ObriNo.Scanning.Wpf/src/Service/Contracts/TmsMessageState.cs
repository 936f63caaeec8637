/*
 * Reports queued message counts by status. TmsMessageState gives one total per state, while
 * TmsMessageStateBreakdown adds queue time, last attempt and message text to each count.
 */
using ObriNo.Scanning.Wpf.Models;
using System;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class TmsMessageState
    {
        public OmsMessageStatus State { get; set; }
        public int Count { get; set; }
    }

    public class TmsMessageStateBreakdown
    {
        public OmsMessageStatus State { get; set; }
        public DateTime QueuedTime { get; set; }
        public DateTime LastAttempt { get; set; }
        public string Message { get; set; }
        public int Count { get; set; }
    }
}
