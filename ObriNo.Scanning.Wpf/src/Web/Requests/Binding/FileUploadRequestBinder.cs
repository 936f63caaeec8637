/*
 * Fills a FileUploadRequest from the request's form data, taking the fileType field and the first
 * uploaded file.
 */
using System;
using System.Linq;

using Nancy;
using Nancy.ModelBinding;

namespace ObriNo.Scanning.Wpf.Web.Requests.Binding
{
    public class FileUploadRequestBinder : IModelBinder
    {
        public object Bind(NancyContext context, Type modelType, object instance, BindingConfig configuration, params string[] blackList)
        {
            var model = instance as FileUploadRequest ?? new FileUploadRequest();

            model.FileType = context.Request.Form["fileType"];
            // Only the first file is kept, and when there are no files the value is null, so
            // callers must handle that.
            model.File = context.Request.Files?.FirstOrDefault();

            return model;
        }

        public bool CanBind(Type modelType)
        {
            return modelType == typeof(FileUploadRequest);
        }
    }
}
