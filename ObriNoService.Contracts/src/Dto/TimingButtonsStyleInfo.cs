/*
 * Timing button styles, with Standard as zero and so the default.
 */
namespace ObriNoService.Contracts.Dto
{
    public enum TimingButtonsStyleInfo : int
    {
        Standard = 0,
        Corporate = 1
    }
}
