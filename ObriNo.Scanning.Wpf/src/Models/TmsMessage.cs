using System;
using ObriNo.Scanning.Wpf.OmsInterface;

namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// A request queued for the OMS: its relative Uri, method and JSON body, and how its upload
    /// went.
    /// </summary>
    public class TmsMessage
    {
        public Guid Id { get; set; }
        public string Uri { get; set; }
        public string Body { get; set; }
        public string Method { get; set; }
        public OmsMessageType MessageType { get; set; }
        public OmsMessageStatus Status { get; set; }
        public DateTime QueuedTime { get; set; }
        public DateTime? LastUploadAttempt { get; set; }
        public DateTime? UploadCompleted { get; set; }
        public int NumberOfAttempts { get; set; }
        public string WebStatus { get; set; }
        public string LastError { get; set; }
    }
}
