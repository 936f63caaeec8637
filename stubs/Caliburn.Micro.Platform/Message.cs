// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): the Message.Attach attached property.
// "[Event Name] = [Action Method(args)]" (several separated by ';') or the short form "Method(args)" calls the
// method on the first DataContext up the tree that has it, when the event is raised.
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly Regex LongForm = new Regex(
            @"^\[\s*Event\s+(?<event>\w+)\s*\]\s*=\s*\[\s*Action\s+(?<action>.+)\]$", RegexOptions.IgnoreCase);

        private static readonly Regex ActionForm = new Regex(
            @"^(?<method>\w+)\s*(\((?<args>.*)\))?$");

        public static string GetAttach(DependencyObject d)
        {
            return (string)d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A later change to the text is ignored here, so only the first value ever attaches
            // handlers. Caliburn.Micro instead removes the triggers of the old text and attaches
            // the new ones.
            if (e.OldValue != null || !(e.NewValue is string text) || PlatformProvider.Current.InDesignMode)
            {
                return;
            }

            foreach (var part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var trimmed = part.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }

                string eventName = d is ButtonBase ? "Click" : "MouseLeftButtonUp";
                var actionText = trimmed;
                var longForm = LongForm.Match(trimmed);
                if (longForm.Success)
                {
                    eventName = longForm.Groups["event"].Value;
                    actionText = longForm.Groups["action"].Value.Trim();
                }

                var action = ActionForm.Match(actionText);
                if (!action.Success)
                {
                    throw new FormatException($"Message.Attach cannot read \"{trimmed}\".");
                }

                var methodName = action.Groups["method"].Value;
                string[] args = null;
                if (action.Groups["args"].Success)
                {
                    args = action.Groups["args"].Value.Split(',')
                        .Select(a => a.Trim())
                        .Where(a => a.Length > 0)
                        .ToArray();
                }

                var eventInfo = d.GetType().GetEvent(eventName)
                                ?? throw new InvalidOperationException(
                                    $"{d.GetType().Name} has no event {eventName} for Message.Attach.");
                var handler = new Handler(d, methodName, args);
                eventInfo.AddEventHandler(d, Delegate.CreateDelegate(eventInfo.EventHandlerType, handler,
                    typeof(Handler).GetMethod(nameof(Handler.OnEvent))));
            }
        }

        private sealed class Handler
        {
            private readonly DependencyObject _element;
            private readonly string _methodName;
            private readonly string[] _args;

            public Handler(DependencyObject element, string methodName, string[] args)
            {
                _element = element;
                _methodName = methodName;
                _args = args;
            }

            /// <summary>
            /// No Can… guard is consulted for these handlers, so the element stays enabled.
            /// Caliburn.Micro's action message disables the element while its guard is false.
            /// </summary>
            public void OnEvent(object sender, EventArgs e)
            {
                for (var current = _element; current != null; current = Parent(current))
                {
                    var target = ActionInvoker.DataContextOf(current);
                    var method = target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(m => m.Name == _methodName
                                             && (_args == null || m.GetParameters().Length == _args.Length));
                    if (method != null)
                    {
                        ActionInvoker.Invoke(target, method, _element, e, _args);
                        return;
                    }
                }

                throw new InvalidOperationException($"No target found for method {_methodName}.");
            }

            private static DependencyObject Parent(DependencyObject d)
            {
                var parent = d is Visual || d is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(d)
                    : null;
                return parent ?? LogicalTreeHelper.GetParent(d);
            }
        }
    }
}
