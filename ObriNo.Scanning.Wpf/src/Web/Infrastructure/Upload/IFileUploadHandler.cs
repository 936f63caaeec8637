/*
 * Handles an uploaded stream together with its device id, file type and name, asynchronously.
 */
using System.IO;
using System.Threading.Tasks;

namespace ObriNo.Scanning.Wpf.Web.Infrastructure.Upload
{
    public interface IFileUploadHandler
    {
        Task HandleUpload(string deviceId, string fileType, string fileName, Stream stream);
    }
}
