// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): calls a view-model method for a
// button convention or a Message.Attach action, honouring a Can{Method} guard and resolving the arguments.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Caliburn.Micro
{
    internal static class ActionInvoker
    {
        /// <summary>
        /// args null: each parameter takes the value of the element named like it, else its default.
        /// </summary>
        public static async void Invoke(object target, MethodInfo method, DependencyObject source, EventArgs e,
            string[] args)
        {
            var guard = FindGuard(target.GetType(), method.Name);
            // Here, only a bool Can{Method} property counts as a guard, and a false guard silently
            // skips the call. Caliburn.Micro also accepts a Can{Method} method as a guard.
            if (guard != null && !(bool)guard.GetValue(target))
            {
                return;
            }

            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var value = args != null
                    ? ResolveArgument(args[i], source, e)
                    : ValueOf(FindElement(source, parameters[i].Name));
                values[i] = Convert(value, parameters[i].ParameterType);
            }

            object result;
            try
            {
                result = method.Invoke(target, values);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }

            if (result is Task task)
            {
                await task;
            }
        }

        // By name among the public instance properties, so that a property hidden with "new" is no ambiguity.
        public static PropertyInfo FindProperty(Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
        }

        // The Can{Method} property that guards a method, when it is a bool.
        internal static PropertyInfo FindGuard(Type type, string methodName)
        {
            var guard = FindProperty(type, "Can" + methodName);
            return guard != null && guard.PropertyType == typeof(bool) ? guard : null;
        }

        internal static object DataContextOf(DependencyObject element)
        {
            return (element as FrameworkElement)?.DataContext ?? (element as FrameworkContentElement)?.DataContext;
        }

        private static object ResolveArgument(string arg, DependencyObject source, EventArgs e)
        {
            switch (arg.ToLowerInvariant())
            {
                case "$datacontext":
                    return DataContextOf(source);
                case "$eventargs":
                    return e;
                case "$source":
                    return (e as RoutedEventArgs)?.OriginalSource ?? source;
                case "$this":
                    return source;
            }

            if (arg.Length >= 2 && (arg[0] == '\'' && arg[arg.Length - 1] == '\'' || arg[0] == '"' && arg[arg.Length - 1] == '"'))
            {
                return arg.Substring(1, arg.Length - 2);
            }

            var element = FindElement(source, arg);
            return element != null ? ValueOf(element) : arg;
        }

        private static object FindElement(DependencyObject source, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            var capitalised = char.ToUpperInvariant(name[0]) + name.Substring(1);
            for (var current = source; current != null; current = LogicalTreeHelper.GetParent(current))
            {
                if (current is FrameworkElement element)
                {
                    var found = element.FindName(name) ?? element.FindName(capitalised);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        private static object ValueOf(object element)
        {
            switch (element)
            {
                case null:
                    return null;
                case TextBox textBox:
                    return textBox.Text;
                case PasswordBox passwordBox:
                    return passwordBox.Password;
                case ToggleButton toggleButton:
                    return toggleButton.IsChecked;
                case Selector selector:
                    return selector.SelectedItem;
                case DatePicker datePicker:
                    return datePicker.SelectedDate;
                case RangeBase rangeBase:
                    return rangeBase.Value;
                case TextBlock textBlock:
                    return textBlock.Text;
                case ContentControl contentControl:
                    return contentControl.Content;
                case FrameworkElement frameworkElement:
                    return frameworkElement.DataContext;
                default:
                    return element;
            }
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value ?? (type.IsValueType ? Activator.CreateInstance(type) : null);
            }

            var converter = TypeDescriptor.GetConverter(type);
            if (converter.CanConvertFrom(value.GetType()))
            {
                return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
            }

            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
