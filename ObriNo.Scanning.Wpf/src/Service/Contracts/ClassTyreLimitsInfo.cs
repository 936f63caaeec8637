/*
 * Extends TyreLimitsInfo with the class it applies to, a racing flag and an optional restriction
 * group id.
 */
using ObriNo.Scanning.Wpf.Models;
using ObriNo.Scanning.Wpf.Service.Contracts;

namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class ClassTyreLimitsInfo : TyreLimitsInfo
    {
        public ClassInfo Class { get; set; }
        public bool IsRacing { get; set; }
        public int? RestrictionGroupId { get; set; }
    }
}
