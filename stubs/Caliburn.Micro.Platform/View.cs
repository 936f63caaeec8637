// Stand-in for Caliburn.Micro's WPF platform assembly (not served here): the View.Model attached property that
// composes a view model into a content control: its view is located, bound and set as the host's content.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        // Marks a window that the bootstrapper made around a view that is not a window.
        internal static readonly DependencyProperty IsGeneratedProperty = DependencyProperty.RegisterAttached(
            "IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        internal static bool GetIsGenerated(DependencyObject d)
        {
            return (bool)d.GetValue(IsGeneratedProperty);
        }

        internal static void SetIsGenerated(DependencyObject d, bool value)
        {
            d.SetValue(IsGeneratedProperty, value);
        }

        private static void OnModelChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == e.NewValue || PlatformProvider.Current.InDesignMode)
            {
                return;
            }

            UIElement view = null;
            if (e.NewValue != null)
            {
                view = ViewLocator.LocateForModel(e.NewValue, host, null);
                if (!ViewModelBinder.IsBoundTo(view, e.NewValue))
                {
                    ViewModelBinder.Bind(e.NewValue, view, null);
                }
            }

            switch (host)
            {
                case ContentControl contentControl:
                    contentControl.Content = view;
                    break;
                case ContentPresenter contentPresenter:
                    contentPresenter.Content = view;
                    break;
            }
        }
    }
}
