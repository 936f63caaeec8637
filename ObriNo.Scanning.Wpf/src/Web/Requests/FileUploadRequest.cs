using Nancy;

namespace ObriNo.Scanning.Wpf.Web.Requests
{
    /// <summary>
    /// A file a scanner uploads, with the kind of file it says it is.
    /// </summary>
    public class FileUploadRequest
    {
        public string FileType { get; set; }

        public HttpFile File { get; set; }
    }
}
