using System.Windows;

namespace ObriNo.Scanning.Wpf.Infrastructure
{
    /// <summary>
    /// Carries a control into places outside the visual tree (e.g. a template selector) through a resource,
    /// so that resources can be looked up from it.
    /// </summary>
    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty ParentControlProperty =
            DependencyProperty.Register(nameof(ParentControl), typeof(FrameworkElement), typeof(BindingProxy));

        public FrameworkElement ParentControl
        {
            get => (FrameworkElement)GetValue(ParentControlProperty);
            set => SetValue(ParentControlProperty, value);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
