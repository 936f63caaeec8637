/*
 * Routes the root and /app paths to views rendered with the module's Model and a named bundle. It
 * also serves an Android package and its JSON info file straight from the Web/AppPackages folder.
 */
using Nancy;

namespace ObriNo.Scanning.Wpf.Web.Modules
{
    public class MainModule : NancyModuleBase
    {
        public MainModule()
        {
            Get[""] = x =>
            {
                return ViewWithBundle("index", Model, "Index");
            };

            Get["/app"] = x =>
            {
                return ViewWithBundle("appdownloads", Model, "Downloads");
            };

            Get["packages/Privenex.Scanning.App.apk"] = x =>
            {
                // The Android package content type lets devices recognise the download as an
                // installable app.
                return Response.AsFile("Web/AppPackages/Privenex.Scanning.App.apk", "application/vnd.android.package-archive");
            };

            Get["packages/appinfo"] = x =>
            {
                return Response.AsFile("Web/AppPackages/AppInfo.json", "application/json");
            };
        }
    }
}
