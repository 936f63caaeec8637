// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): binds a view to its view model. It sets
// the DataContext, attaches the view, binds a window's title to the display name, and joins each named element
// of the view to the view model's property or method of that name, by the kind of element.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        // The view model a view was bound to: nested views are left to their own binding.
        private static readonly DependencyProperty BoundModelProperty = DependencyProperty.RegisterAttached(
            "BoundModel", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        private static readonly IValueConverter BooleanToVisibility = new BooleanToVisibilityConverter();

        private static DataTemplate _viewModelItemTemplate;

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            view.SetValue(BoundModelProperty, viewModel);
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
            }

            if (viewModel is IViewAware viewAware)
            {
                viewAware.AttachView(view, context);
            }

            if (viewModel is IHaveDisplayName && view is Window window && IsFree(window, Window.TitleProperty))
            {
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)));
            }

            var type = viewModel.GetType();
            var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            foreach (var named in NamedElements(view))
            {
                // Caliburn.Micro reads an underscore in an element name as a property path:
                // Customer_Name binds Customer.Name. In this stub, any name with an underscore is
                // skipped and gets no convention.
                if (named.Name.Contains("_"))
                {
                    continue;
                }

                var property = ActionInvoker.FindProperty(type, named.Name);
                if (property != null)
                {
                    BindProperty(named, property, type);
                    continue;
                }

                var method = methods.FirstOrDefault(m => m.Name == named.Name && !m.IsSpecialName);
                if (method != null)
                {
                    BindMethod(named, viewModel, method);
                }
            }
        }

        internal static bool IsBoundTo(DependencyObject view, object viewModel)
        {
            return view.GetValue(BoundModelProperty) == viewModel;
        }

        private static IEnumerable<FrameworkElement> NamedElements(DependencyObject view)
        {
            var found = new List<FrameworkElement>();
            var pending = new Queue<DependencyObject>(LogicalTreeHelper.GetChildren(view).OfType<DependencyObject>());
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                if (current is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                {
                    found.Add(element);
                }

                // A nested view is bound to its own view model.
                if (current.ReadLocalValue(View.ModelProperty) != DependencyProperty.UnsetValue
                    || current.GetValue(BoundModelProperty) != null)
                {
                    continue;
                }

                foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>())
                {
                    pending.Enqueue(child);
                }
            }

            return found;
        }

        private static void BindProperty(FrameworkElement element, PropertyInfo property, Type modelType)
        {
            var isBool = property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?);
            switch (element)
            {
                case PasswordBox _:
                    return;
                case ToggleButton _:
                    SetBinding(element, ToggleButton.IsCheckedProperty, property, BindingMode.TwoWay);
                    return;
                case ButtonBase _:
                    break;
                case ContentControl _:
                    if (isBool)
                    {
                        break;
                    }

                    if (property.PropertyType == typeof(string) || property.PropertyType.IsValueType)
                    {
                        SetBinding(element, ContentControl.ContentProperty, property, BindingMode.OneWay);
                    }
                    else if (IsFree(element, ContentControl.ContentProperty))
                    {
                        SetBinding(element, View.ModelProperty, property, BindingMode.OneWay);
                    }

                    return;
                case ItemsControl itemsControl:
                    BindItems(itemsControl, property, modelType);
                    return;
                case TextBox _:
                    if (IsFree(element, TextBox.TextProperty))
                    {
                        element.SetBinding(TextBox.TextProperty, new Binding(property.Name)
                        {
                            Mode = IsWritable(property) ? BindingMode.TwoWay : BindingMode.OneWay,
                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                            ValidatesOnDataErrors = true
                        });
                    }

                    return;
                case TextBlock _:
                    SetBinding(element, TextBlock.TextProperty, property, BindingMode.OneWay);
                    return;
                case DatePicker _:
                    SetBinding(element, DatePicker.SelectedDateProperty, property, BindingMode.TwoWay);
                    return;
                case Image _:
                    SetBinding(element, Image.SourceProperty, property, BindingMode.OneWay);
                    return;
                case RangeBase _:
                    SetBinding(element, RangeBase.ValueProperty, property, BindingMode.TwoWay);
                    return;
            }

            if (isBool)
            {
                SetBinding(element, UIElement.VisibilityProperty, property, BindingMode.OneWay, BooleanToVisibility);
            }
        }

        private static void BindItems(ItemsControl itemsControl, PropertyInfo property, Type modelType)
        {
            if (IsFree(itemsControl, ItemsControl.ItemsSourceProperty) && itemsControl.Items.Count == 0)
            {
                SetBinding(itemsControl, ItemsControl.ItemsSourceProperty, property, BindingMode.OneWay);
            }

            if (itemsControl is Selector)
            {
                var selected = SelectedItemCandidates(property.Name)
                    .Select(name => ActionInvoker.FindProperty(modelType, name))
                    .FirstOrDefault(p => p != null);
                if (selected != null)
                {
                    SetBinding(itemsControl, Selector.SelectedItemProperty, selected, BindingMode.TwoWay);
                }
            }

            // Items that are view models are shown through their own views; other items keep the default look.
            if (!(itemsControl is DataGrid)
                && !(itemsControl is ListView listView && listView.View != null)
                && IsFree(itemsControl, ItemsControl.ItemTemplateProperty)
                && IsFree(itemsControl, ItemsControl.ItemTemplateSelectorProperty)
                && string.IsNullOrEmpty(itemsControl.DisplayMemberPath))
            {
                // Caliburn.Micro applies its default view-model item template to any item type
                // that is not a value type or string. This stub picks the template per item at run
                // time, and only items that are IViewAware get a composed view.
                itemsControl.ItemTemplateSelector = new ViewModelTemplateSelector();
            }
        }

        /// <summary>
        /// Each singular form yields Selected and then Active. With "Items", this gives
        /// SelectedItem, ActiveItem. Caliburn.Micro derives Active, Selected and Current, in that
        /// order. Here a Current… property is never bound, and Selected wins over Active when both
        /// exist. The extra "es" trim is also not Caliburn's.
        /// </summary>
        private static IEnumerable<string> SelectedItemCandidates(string name)
        {
            var singulars = new List<string>();
            if (name.EndsWith("ies", StringComparison.Ordinal))
            {
                singulars.Add(name.Substring(0, name.Length - 3) + "y");
            }

            if (name.EndsWith("s", StringComparison.Ordinal))
            {
                singulars.Add(name.Substring(0, name.Length - 1));
            }

            if (name.EndsWith("es", StringComparison.Ordinal))
            {
                singulars.Add(name.Substring(0, name.Length - 2));
            }

            foreach (var singular in singulars)
            {
                yield return "Selected" + singular;
                yield return "Active" + singular;
            }
        }

        private static void BindMethod(FrameworkElement element, object viewModel, MethodInfo method)
        {
            // Only buttons get a method by convention here, wired to Click. Caliburn.Micro
            // attaches a method to the default event of any named element whose type has a
            // convention.
            if (!(element is ButtonBase button)
                || !IsFree(button, ButtonBase.CommandProperty)
                || !IsFree(button, Message.AttachProperty))
            {
                return;
            }

            button.Click += (s, e) => ActionInvoker.Invoke(viewModel, method, button, e, null);

            var guard = ActionInvoker.FindGuard(viewModel.GetType(), method.Name);
            if (guard != null)
            {
                SetBinding(button, UIElement.IsEnabledProperty, guard, BindingMode.OneWay);
            }
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty target, PropertyInfo property,
            BindingMode mode, IValueConverter converter = null)
        {
            if (!IsFree(element, target))
            {
                return;
            }

            element.SetBinding(target, new Binding(property.Name)
            {
                Mode = mode == BindingMode.TwoWay && !IsWritable(property) ? BindingMode.OneWay : mode,
                Converter = converter
            });
        }

        // True when the XAML neither sets nor binds the property.
        private static bool IsFree(DependencyObject element, DependencyProperty target)
        {
            return element.ReadLocalValue(target) == DependencyProperty.UnsetValue;
        }

        private static bool IsWritable(PropertyInfo property)
        {
            return property.CanWrite && property.GetSetMethod() != null;
        }

        private sealed class ViewModelTemplateSelector : DataTemplateSelector
        {
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                return item is IViewAware ? ViewModelItemTemplate : null;
            }
        }

        private static DataTemplate ViewModelItemTemplate
        {
            get
            {
                if (_viewModelItemTemplate == null)
                {
                    var host = new FrameworkElementFactory(typeof(ContentControl));
                    host.SetBinding(View.ModelProperty, new Binding());
                    _viewModelItemTemplate = new DataTemplate { VisualTree = host };
                    _viewModelItemTemplate.Seal();
                }

                return _viewModelItemTemplate;
            }
        }
    }
}
