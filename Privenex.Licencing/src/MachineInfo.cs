/*
 * Plain data describing this machine. LicenceServiceClient sends it as the Machine field of a
 * redeem request serialised with Json.NET, so the property names here become the JSON keys the
 * licence server reads.
 */
namespace Privenex.Licencing
{
    /// <summary>
    /// This machine's details, as RhinoLicense.GetMachineInfo collects them for the licence server.
    /// </summary>
    public class MachineInfo
    {
        public string MachineName { get; set; }
        public string AppVersion { get; set; }
        public string ProcessorId { get; set; }
        public string PrimaryDiskId { get; set; }
        public Motherboard Motherboard { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public Nic[] Nics { get; set; }
        public Memory Memory { get; set; }
        public string ClrVersion { get; set; }
        public string OsVersion { get; set; }
    }

    public class Motherboard
    {
        public string SerialNumber { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Sizes in kilobytes.
    /// </summary>
    public class Memory
    {
        /// <summary>
        /// In kilobytes, so 16 GB of physical memory is 16777216.
        /// </summary>
        public long Physical { get; set; }
        public long Virtual { get; set; }
        public long FreePhysical { get; set; }
        public long FreeVirtual { get; set; }
    }

    public class Nic
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Mac { get; set; }
    }
}
