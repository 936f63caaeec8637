/*
 * Gives each request a dynamic view model whose Master entry is rebuilt by a before-route hook,
 * and renders named views after setting the page title on it.
 */
using System.Dynamic;
using Nancy;
using Nancy.Responses.Negotiation;
using ObriNo.Scanning.Wpf.Web.Models;

namespace ObriNo.Scanning.Wpf.Web.Modules
{
    public class NancyModuleBase : NancyModule
    {
        /// <summary>
        /// Dynamic object which acts as view model for views
        /// </summary>
        protected dynamic Model = new ExpandoObject();

        public NancyModuleBase()
        {
            SetupDefaults();
        }


        public NancyModuleBase(string modulePath)
            : base(modulePath)
        {
            SetupDefaults();
        }

        private void SetupDefaults()
        {
            // The hook runs before each route; returning null lets the request continue to its
            // handler.
            Before.AddItemToEndOfPipeline(ctx =>
            {
                Model.Master = new MasterModel();
                return null;
            });
        }

        public Negotiator ViewWithBundle(string viewName, object model, string pageTitle)
        {
            // Relies on the hook having set Model.Master; the view receives the passed model, not
            // Model.
            Model.Master.SetTitle(pageTitle);
            return View[viewName, model];
        }


    }
}
