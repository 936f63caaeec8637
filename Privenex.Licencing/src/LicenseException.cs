using System;

namespace Privenex.Licencing
{
    /// <summary>
    /// The one exception RhinoLicense.Validate throws; the inner exception holds the validator's reason.
    /// </summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
