namespace ObriNo.Scanning.Wpf.Messages
{
    /// <summary>
    /// The competitors or their tyres were brought in line with the OMS.
    /// </summary>
    public class CompetitorsResynchronized
    {
    }
}
