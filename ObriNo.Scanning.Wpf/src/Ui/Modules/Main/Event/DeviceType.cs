/*
 * Device kinds Scanner or Tms; Scanner is zero and the default.
 */
namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event
{
    public enum DeviceType
    {
        Scanner,
        Tms
    }
}
