/*
 * Lets a GridView column be hidden, which GridViewColumn has no property for, by setting Width to
 * 0 and later restoring the saved width. Visibility and Show both call OnVisibilityChanged; they
 * are not kept in sync, so the latest change of either decides. Both default to shown and bind
 * two-way.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObriNo.Scanning.Wpf.Ui
{
    public class GridViewColumnExt : GridViewColumn
    {
        public static readonly DependencyProperty VisibilityProperty =
            DependencyProperty.Register("Visibility", typeof(Visibility), typeof(GridViewColumnExt),
                new FrameworkPropertyMetadata(Visibility.Visible,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnVisibilityPropertyChanged));

        public static readonly DependencyProperty ShowProperty =
            DependencyProperty.Register("Show", typeof(bool), typeof(GridViewColumnExt),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnShowPropertyChanged));
        /// <summary>
        /// Starts at 0. GridViewColumn's default Width is NaN for auto size; NaN is not 0, so it is
        /// saved and an auto-sized column returns to auto sizing.
        /// </summary>
        private double _visibleWidth;

        public Visibility Visibility
        {
            get => (Visibility) GetValue(VisibilityProperty);
            set => SetValue(VisibilityProperty, value);
        }

        public bool Show
        {
            get => (bool) GetValue(ShowProperty);
            set => SetValue(ShowProperty, value);
        }

        private static void OnVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GridViewColumnExt column)
            {
                // Hidden and Collapsed both hide the column.
                column.OnVisibilityChanged((Visibility) e.NewValue == Visibility.Visible);
            }
        }

        private static void OnShowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GridViewColumnExt column)
            {
                column.OnVisibilityChanged((bool) e.NewValue);
            }
        }

        private void OnVisibilityChanged(bool visible)
        {
            if (visible)
            {
                Width = _visibleWidth;
            }
            else
            {
                // A second hide finds the width already 0 and keeps the width saved by the first.
                if (Width != 0)
                {
                    _visibleWidth = Width;
                }
                Width = 0;
            }
        }
    }
}
