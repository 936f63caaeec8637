namespace ObriNo.Core.Extensions
{
    public static class BooleanExtensions
    {
        /// <summary>
        /// True only when the value is there and true, e.g. a dialog's result.
        /// </summary>
        public static bool IsTrue(this bool? value)
        {
            return value == true;
        }
    }
}
