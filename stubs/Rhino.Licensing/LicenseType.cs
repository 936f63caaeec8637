// Stand-in for the Rhino.Licensing library (not served here): the licence types a licence file names.
namespace Rhino.Licensing
{
    public enum LicenseType
    {
        None,
        Trial,
        Standard,
        Personal,
        Floating,
        Subscription
    }
}
