namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// Queued OMS messages were sent, or failed to send.
    /// </summary>
    public class TmsUploadProcessed
    {
    }
}
