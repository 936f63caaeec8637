using System;

namespace Privenex.Licencing
{
    /// <summary>
    /// The licence was revoked by the licence server. Not a Rhino exception, so RhinoLicense reports it apart.
    /// </summary>
    public class LicenceRevokedException : Exception
    {
        public LicenceRevokedException(string message) : base(message)
        {
        }
    }
}
