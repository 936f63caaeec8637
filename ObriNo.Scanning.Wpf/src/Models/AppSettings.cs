using System.Collections.Generic;
using PetaPoco;

namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// The settings row (id 1) with the item and per-class settings loaded beside it.
    /// </summary>
    public class AppSettings
    {
        public int AppSettingsId { get; set; }
        [Column("ImportUrl")]
        public string OmsBaseUri { get; set; }
        [Column("ImportToken")]
        public string OmsAuthToken { get; set; }
        public TyreLimits GeneralTyreLimits { get; set; }
        public List<AppItemSettings> ItemSettings { get; set; }
        public List<AppClassSettings> DefaultClassTyreLimits { get; set; }
    }
}
