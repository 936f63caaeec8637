// Stand-in for the Nancy web framework (not served here): model binding. Bind<T>() uses the
// binder that the locator finds for the type, else reads the request body as JSON.
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace Nancy.ModelBinding
{
    public class BindingConfig
    {
        public static readonly BindingConfig Default = new BindingConfig();
    }

    public interface IModelBinder
    {
        object Bind(NancyContext context, Type modelType, object instance, BindingConfig configuration, params string[] blackList);

        bool CanBind(Type modelType);
    }

    public interface IModelBinderLocator
    {
        /// <summary>The binder for the type, or null to bind the JSON body.</summary>
        IModelBinder GetBinderForType(Type modelType, NancyContext context);
    }

    public static class ModuleExtensions
    {
        /// <summary>
        /// Property names match ignoring case; an empty body gives a new instance.
        /// </summary>
        public static TModel Bind<TModel>(this NancyModule module)
        {
            var context = module.Context;
            var binder = context.ModelBinderLocator?.GetBinderForType(typeof(TModel), context);
            if (binder != null)
            {
                return (TModel)binder.Bind(context, typeof(TModel), null, BindingConfig.Default);
            }

            var body = context.Request.Body;
            body.Position = 0;
            var json = new StreamReader(body, Encoding.UTF8).ReadToEnd();
            return string.IsNullOrWhiteSpace(json) ? Activator.CreateInstance<TModel>() : JsonConvert.DeserializeObject<TModel>(json);
        }
    }
}
