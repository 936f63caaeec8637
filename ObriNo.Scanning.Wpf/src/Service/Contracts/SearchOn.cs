/*
 * Field a search term matches; Barcode is zero and therefore the default.
 */
namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public enum SearchOn
    {
        Barcode,
        Competitor
    }
}
