// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): the platform provider that runs the
// framework's UI-thread work on the WPF dispatcher and finds, loads and closes views.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher _dispatcher;
        private readonly bool _inDesignMode;

        public XamlPlatformProvider()
        {
            _dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
            _inDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public bool InDesignMode => _inDesignMode;

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public void OnUIThread(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        public Task OnUIThreadAsync(Func<Task> action)
        {
            return _dispatcher.CheckAccess() ? action() : _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        /// <summary>
        /// Unlike Caliburn.Micro, which unwraps views it generated itself to reach the first
        /// non-generated one, this stub returns the view unchanged.
        /// </summary>
        public object GetFirstNonGeneratedView(object view)
        {
            return view;
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
            {
                return;
            }

            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
            {
                return;
            }

            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views,
            bool? dialogResult)
        {
            return cancellationToken =>
            {
                OnUIThread(() =>
                {
                    foreach (var view in views)
                    {
                        var window = view as Window ?? (view is DependencyObject d ? Window.GetWindow(d) : null);
                        if (window == null)
                        {
                            continue;
                        }

                        if (dialogResult.HasValue)
                        {
                            try
                            {
                                window.DialogResult = dialogResult;
                                return;
                            }
                            catch (InvalidOperationException)
                            {
                                // The window was not shown as a dialog: close it.
                            }
                        }

                        window.Close();
                        return;
                    }
                });
                return Task.CompletedTask;
            };
        }
    }
}
