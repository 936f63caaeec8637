namespace ObriNo.Scanning.Wpf.Ui.Modules.Main.Event.Reports
{
    public interface IReportViewModel
    {
        string Name { get; }

        int Order { get; }
    }
}
