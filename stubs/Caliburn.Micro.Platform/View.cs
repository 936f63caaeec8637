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

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            if (PlatformProvider.Current.InDesignMode)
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
