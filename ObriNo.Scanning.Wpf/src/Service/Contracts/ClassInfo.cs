/*
 * Plain data holder that identifies a class by numeric id, code and name.
 */
namespace ObriNo.Scanning.Wpf.Service.Contracts
{
    public class ClassInfo
    {
        public int ClassId { get; set; }
        public string ClassCode { get; set; }
        public string ClassName { get; set; }
    }
}
