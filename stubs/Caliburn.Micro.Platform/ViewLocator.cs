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
            var name = modelType.FullName;
            if (name == null || !name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                return null;
            }

            name = name.Substring(0, name.Length - "Model".Length).Replace(".ViewModels.", ".Views.");
            var viewType = modelType.Assembly.GetType(name);
            return viewType != null && typeof(UIElement).IsAssignableFrom(viewType) ? viewType : null;
        }
    }
}
