/*
 * Horizontal report text alignments; Left is zero and therefore the default.
 */
namespace ObriNo.Scanning.Wpf.Reports
{
    public enum ReportTextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }
}
