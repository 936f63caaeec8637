// Stand-in for the Rhino.Licensing library (not served here): the exceptions that the licence library catches.
using System;

namespace Rhino.Licensing
{
    /// <summary>
    /// A licence that is present but cannot be accepted, such as one whose signature does not match.
    /// </summary>
    public class RhinoLicensingException : Exception
    {
        public RhinoLicensingException(string message) : base(message)
        {
        }
    }

    public class LicenseNotFoundException : RhinoLicensingException
    {
        public LicenseNotFoundException(string message) : base(message)
        {
        }
    }

    public class LicenseFileNotFoundException : RhinoLicensingException
    {
        public LicenseFileNotFoundException(string message) : base(message)
        {
        }
    }

    public class LicenseExpiredException : RhinoLicensingException
    {
        public LicenseExpiredException(string message) : base(message)
        {
        }
    }
}
