// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): finds the view of a view model by
// name: "…ViewModel" → "…View" (and ".ViewModels." → ".Views."), in the view model's assembly.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement cached && !(cached is Window))
            {
                // A cached view is reused unless it still sits in another host.
                var parent = (cached as FrameworkElement)?.Parent;
                if (parent == null || parent == displayLocation)
                {
                    return cached;
                }
            }

            var viewType = LocateTypeForModelType(model.GetType());
            if (viewType == null)
            {
                return new TextBlock { Text = $"Cannot find view for {model.GetType()}." };
            }

            return (UIElement)Activator.CreateInstance(viewType);
        }

        private static Type LocateTypeForModelType(Type modelType)
        {
            // Base types are tried too, so that a proxy of a view model finds the view model's view.
            for (var type = modelType; type != null && type != typeof(object); type = type.BaseType)
            {
                var name = type.FullName;
                if (name == null)
                {
                    continue;
                }

                var tick = name.IndexOf('`');
                if (tick >= 0)
                {
                    name = name.Substring(0, tick);
                }

                if (!name.EndsWith("ViewModel", StringComparison.Ordinal))
                {
                    continue;
                }

                name = name.Substring(0, name.Length - "Model".Length).Replace(".ViewModels.", ".Views.");
                var viewType = type.Assembly.GetType(name);
                if (viewType != null && typeof(UIElement).IsAssignableFrom(viewType))
                {
                    return viewType;
                }
            }

            return null;
        }
    }
}
