namespace ObriNo.Scanning.Wpf.Models
{
    /// <summary>
    /// Whether scanners record an item type, and the barcode format they accept for it.
    /// </summary>
    public class AppItemSettings
    {
        public ItemType ItemSettingType { get; set; }
        public bool IsEnabled { get; set; }
        public string BarcodeFormat { get; set; }
    }
}
