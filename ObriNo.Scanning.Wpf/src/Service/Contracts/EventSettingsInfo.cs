/*
 * Declares an empty event settings contract type with no properties.
 */
using ObriNo.Scanning.Wpf.Models;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class EventSettingsInfo
    {
    }
}
