// Stand-in for the MahApps.Metro library (not served here): the theme values that the app's theme manager names.
namespace MahApps.Metro.Controls
{
    public enum Theme
    {
        Light,
        Dark
    }
}
