namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// The OMS upload queue woke to send what it holds.
    /// </summary>
    public class TmsUploadProcessing
    {
    }
}
