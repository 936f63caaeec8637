/*
 * Chooses a tab header template per item by reading one property of the item, turning its value
 * into a resource key and looking that key up from a parent control. GetBoundValue resolves the
 * property through a temporary binding on a private dependency object. SelectTemplate then builds
 * the key and searches the proxy's parent control. A missing proxy, null value or unmatched key
 * all fall back to the base selector.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ObriNo.Scanning.Wpf.Infrastructure;

namespace ObriNo.Scanning.Wpf.Controls
{
    public class TabHeaderTemplateSelector : DataTemplateSelector
    {
        public string BindingPath { get; set; }

        public BindingProxy BindingProxy { get; set; }

        private object GetBoundValue(string bindingPath, object item)
        {
            // The binding needs an explicit Source because the target is not in any visual tree.
            // If the path does not resolve, Value keeps its default of null.
            var binding = new Binding(bindingPath) { Source = item };
            var target = new BindingTarget();
            BindingOperations.SetBinding(target, BindingTarget.ValueProperty, binding);

            return target.Value;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && BindingProxy != null && BindingProxy.ParentControl != null)
            {
                var boundValue = GetBoundValue(BindingPath, item);
                if (boundValue != null)
                {
                    // For example, a bound value of Tyre gives the key "TyreHeaderTemplate".
                    var resourceKey = string.Format("{0}HeaderTemplate", boundValue);
                    // TryFindResource returns null when the key is missing, and the `as` cast
                    // turns a resource that is not a DataTemplate into null, so neither case
                    // throws.
                    var template = BindingProxy.ParentControl.TryFindResource(resourceKey) as DataTemplate;

                    if (template != null)
                    {
                        return template;
                    }
                }
            }

            return base.SelectTemplate(item, container);
        }


        private class BindingTarget : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(BindingTarget), new UIPropertyMetadata(null));
            public object Value
            {
                get { return GetValue(ValueProperty); }
                set { SetValue(ValueProperty, value); }
            }
        }
    }
}
