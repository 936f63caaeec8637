using System;

namespace ObriNo.Core.Extensions
{
    public static class AggregateExceptionExtensions
    {
        /// <summary>
        /// The first exception inside the aggregate once nested aggregates are flattened, or null
        /// when it holds none.
        /// </summary>
        public static Exception Unwrap(this AggregateException exception)
        {
            return exception.Flatten().InnerException;
        }
    }
}
