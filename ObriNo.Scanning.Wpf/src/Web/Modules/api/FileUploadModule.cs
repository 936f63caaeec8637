/*
 * Handles POST /file/upload: binds the form to a FileUploadRequest and passes the file's name and
 * stream, the file type and the deviceId header to the upload handler.
 */
using System;
using ObriNo.Scanning.Wpf.Web.Infrastructure.Upload;
using ObriNo.Scanning.Wpf.Web.Requests;
using Nancy;
using Nancy.ModelBinding;

namespace ObriNo.Scanning.Wpf.Web.Modules.api
{
    public class FileUploadModule : NancyApiModuleBase
    {
        public FileUploadModule(IFileUploadHandler fileUploadHandler) 
            : base("/file")
        {
            Post["/upload", true] = async (x, ct) =>
            {
                var request = this.Bind<FileUploadRequest>();

                // No file part means 400, without calling the handler.
                if (request.File == null)
                {
                    return HttpStatusCode.BadRequest;
                }

                await fileUploadHandler.HandleUpload(DeviceId, request.FileType, request.File.Name, request.File.Value);

                return HttpStatusCode.OK;
            };
        }
    }
}
