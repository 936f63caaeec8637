/*
 * Ways to combine several results into one, each with a label; Best is zero, the default.
 */
using System.ComponentModel;

namespace ObriNo.Core.Enums
{
    public enum MergeOptions
    {
        [Description("Best result")]
        Best = 0,

        [Description("Sum of all results")]
        Total = 1,

        [Description("Average result")]
        Average = 2,

        [Description("Last result")]
        LastResult = 3
    }
}
