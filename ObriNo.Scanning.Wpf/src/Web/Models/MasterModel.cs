/*
 * Holds a page title whose placeholder text shows until SetTitle replaces it.
 */
namespace ObriNo.Scanning.Wpf.Web.Models
{
    public class MasterModel
    {
        private string _title = "*** NOT SET - please call SetTitle ***";

        public string Title => _title;

        public void SetTitle(string title)
        {
            _title = title;
        }
    }
}
