/*
 * Wraps each value of enum T with text from its Description extension for display; BuildItems
 * yields one wrapper per value and throws if T is not an enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TranxDecoderSimulator.Extensions;

namespace ObriNo.Scanning.Wpf.Ui
{
    public class EnumItemViewModel<T>
    {
        public EnumItemViewModel(T item)
        {
            Item = item;
        }

        public T Item { get; }

        public string Name => Item.Description();

        public static IEnumerable<EnumItemViewModel<T>> BuildItems()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Select(i => new EnumItemViewModel<T>(i));
        }
    }
}
