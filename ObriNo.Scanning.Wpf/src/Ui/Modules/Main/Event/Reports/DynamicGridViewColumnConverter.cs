/*
 * Turns a column configuration into a new GridView whose columns keep the configuration's order,
 * each showing its header and binding row text to the column's data path.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public class DynamicGridViewColumnConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var config = value as ListViewColumnConfig;
            // Any other input, null included, returns Binding.DoNothing, which leaves the target's
            // current view in place.
            if (config == null)
                return Binding.DoNothing;

            var gridView = new GridView();

            foreach (var column in config.Columns)
            {
                var binding = new Binding(column.DataField);

                gridView.Columns.Add(new GridViewColumn
                {
                    Header = column.Header,
                    DisplayMemberBinding = binding
                });
            }

            return gridView;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way binding is supported; writing back throws.
            throw new NotSupportedException();
        }
    }
}
