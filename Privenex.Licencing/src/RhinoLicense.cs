/*
 * Holds a licence's current state on top of a Rhino.Licensing-based validator, and gathers machine
 * details through WMI, the registry and network APIs. Import, UpdateStats and Revoke each pass
 * data to the validator and then call Validate. Validate re-reads the licence, refreshes the state
 * properties, raises StatusChanged and throws LicenseException on failure. The constructor only
 * builds the validator, so the state properties keep their defaults until Validate first runs. The
 * timestamp properties read through to the validator. Most machine-info helpers return empty or
 * default values when their query fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Subjects;
using ObriNo.Core.Infrastructure.Logging;
using Microsoft.Win32;
using Rhino.Licensing;

namespace Privenex.Licencing
{
    public class RhinoLicense : ILicense
    {
        private readonly ILogger _logger;

        /// <summary>
        /// XML-encoded RSA key holding only a modulus and exponent, handed to the validator at
        /// construction.
        /// </summary>
        private const string PublicKey =
            "<RSAKeyValue><Modulus>pqIatCid6u5+FOi1Pnpb3pE2lDWvGxzGMzLBwW8LAWFmbWcazdDSdJPXNwxGtMzFkXMEX7mrwRGry3xywAbemEpNUhNsNcFToQU8G7NKm1y5S2tVWc3fy1d/nMLDrNhhl5YDspYVAGlqTuW2n3lzqsHaYzkNLG2S9Vp+bbO2nn93y+Fl7Lj1IPprYxIohiqQe6tp+jrx5QtX+19sXMdUNKZqKAfiMmmFpLW20QycPfckRsn78HXN04g2MeNuEYABznYVYoeZOqQtQY201zt203SaGC1xJc+r5/L+qvFl9RCCE5K3ghJxIOHT+EAixNAMwkFAO8gWWi2dGDDKNRNq1f2RQ0N3X+Bj4TyNXfzBlGAKX7vkGVue/MFIMt49gD2YSq+VYvCoCYIjJHE2OZ84+i8I3An440ymofT0i8smBx1QXsTLIbO6//vgHB6eQdOVmQdDyD0R9l2VcXgQhG/10sutMvP8vJ4EpI6ISCsA/D2lrCEe/34WPmaa0fF/clM6GZxTfc0Nrfmg/R8wui0H/6EvhmpQ+vCMl3cziIHgUnTpHlJFuLep71vlaltCm74VFqmQrxV3oLiHJbzSMA1pT+pB26M4+EOiNgbttvBwSICsspVaEIT2Kmu102ZpT7mpfOU9kPBrOFjwA0AS4kZqXA5PfwNJamaC4897P+j6alM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private readonly PrivenexLicenceValidator _validator;

        /// <summary>
        /// Both the legacy and current file names go to the validator; no licence is read here, so
        /// Validate or Import must run before the state properties mean anything.
        /// </summary>
        public RhinoLicense(ILogger logger, string legacyFileName, string fileName, LicenceType licenceType)
        {
            _logger = logger;
            LicenceType = licenceType;
            _validator = new PrivenexLicenceValidator(PublicKey, legacyFileName, fileName, _logger);
        }

        /// <summary>
        /// Re-validates after the import so the properties and StatusChanged reflect the new
        /// licence; a rejected licence surfaces as LicenseException from Validate after the
        /// validator has already received it.
        /// </summary>
        public void Import(string license, DateTimeOffset lastLicenceCheck, DateTimeOffset lastRenewDate)
        {
            _logger.Info(() => "Saving License");
            _validator.ImportLicence(license, lastLicenceCheck, lastRenewDate);
            Validate();
        }

        /// <summary>
        /// Same pattern as Import: the validator records the timestamps, then a full re-validation
        /// refreshes state and may throw LicenseException.
        /// </summary>
        public void UpdateStats(DateTimeOffset lastLicenceCheck, DateTimeOffset lastRenewDate)
        {
            _validator.UpdateStats(lastLicenceCheck, lastRenewDate);
            Validate();
        }

        /// <summary>
        /// These private setters are written only in Validate's finally block.
        /// </summary>
        public string Name { get; private set; }

        public LicenceType LicenceType { get; }

        public bool IsValid { get; private set; }

        public string Status { get; private set; }

        public TimeSpan LeaseTimeout { get; private set; }
        public Guid LicenceId { get; private set; }

        public string Type { get; private set; }

        public DateTime Expiration { get; private set; }

        /// <summary>
        /// Read live from the validator, so these follow the latest Import or UpdateStats without
        /// waiting for Validate.
        /// </summary>
        public DateTimeOffset LastLicenceCheck => _validator.LastLicenceCheck;

        public DateTimeOffset LastRenewDate => _validator.LastRenewDate;

        public Version LastLicenceCheckVersion => _validator.LastLicenceCheckVersion;

        public IDictionary<string, string> Attributes { get; private set; }

        /// <summary>
        /// Re-validates so Status and IsValid reflect the revocation; any rejection shows up as
        /// LicenseException thrown from here.
        /// </summary>
        public void Revoke()
        {
            _validator.Revoke();
            Validate();
        }

        public void Validate()
        {
            Exception ex = null;
            string reason = null;
            // Cleared first so every failure path leaves IsValid false; only a passed assertion
            // sets it true.
            IsValid = false;
            // Failures map to a user-facing Status and a log reason. C# takes the first matching
            // catch, so the specific exceptions must stay above RhinoLicensingException and
            // Exception.
            try
            {
                // The validator is re-initialized on every call, ahead of the assertion.
                _validator.Initialize();
                _validator.AssertValidLicense();
                IsValid = true;
                Status = "Valid";
            }
            catch (LicenseFileNotFoundException e)
            {
                Status = "No license found";
                reason = "Unable to find license file";

                ex = e;
            }
            catch (LicenseNotFoundException e)
            {
                // Handled exactly like a missing file, with the same Status and reason.
                Status = "No license found";
                reason = "Unable to find license file";
                ex = e;
            }
            catch (LicenseExpiredException e)
            {
                Status = "License has expired";
                reason = "License has expired";
                ex = e;
            }
            catch (LicenceRevokedException e)
            {
                Status = "Licence has been revoked";
                reason = "Licence has been revoked";
                ex = e;
            }
            catch (RhinoLicensingException e)
            {
                Status = "No valid license found";
                reason = "Unable to find valid license";
                ex = e;
            }
            catch (Exception e)
            {
                Status = "Unable to read license";
                reason = "Unable to validate license";
                ex = e;
            }
            finally
            {
                // Runs on success and failure alike, so Name, Expiration, Type, LicenceId and
                // Attributes are copied from the validator even when the licence was rejected.
                Expiration = _validator?.ExpirationDate ?? DateTime.MinValue;
                Type = _validator == null ? "Unknown" : _validator.LicenseType.ToString();
                Name = _validator == null ? "" : _validator.Name;
                LicenceId = _validator?.UserId ?? Guid.Empty;
                Attributes = _validator == null ? new Dictionary<string, string>() : _validator.LicenseAttributes;
                // Raised before any rethrow, so subscribers see the updated Status even when the
                // caller gets an exception.
                _statusChanged.OnNext(Unit.Default);
                if (ex != null)
                {
                    _logger.Fatal(reason, ex);
                    // The original exception is wrapped with the reason as message, giving callers
                    // of Validate, Import, UpdateStats and Revoke one exception type for these
                    // mapped failures.
                    throw new LicenseException(reason, ex);
                }
            }
        }

        /// <summary>
        /// Most helpers catch their own errors, so one failed query does not stop the rest. GetNics
        /// and the entry-assembly version lookup are not wrapped, so their exceptions propagate.
        /// </summary>
        public MachineInfo GetMachineInfo()
        {
            var processorId = GetProcessorId();
            var diskId = GetHardDiskId();
            var motherboard = GetMotherboardInfo();
            var manufactorer = GetManufacturer();
            var model = GetModel();
            var nics = GetNics();
            var clrVersion = GetDotNetVersion();
            var osVersion = Environment.OSVersion;
            var memory = GetMemory();
            return new MachineInfo
            {
                MachineName = Environment.MachineName,
                AppVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString(),
                ProcessorId = processorId,
                PrimaryDiskId = diskId,
                Motherboard = motherboard,
                Manufacturer = manufactorer,
                Model = model,
                Nics = nics,
                Memory = memory,
                ClrVersion = clrVersion,
                OsVersion = osVersion.ToString()
            };
        }

        public IObservable<Unit> StatusChanged => _statusChanged;

        /// <summary>
        /// Receives one Unit per Validate call, on success or failure; this class only ever calls
        /// OnNext on it.
        /// </summary>
        private readonly Subject<Unit> _statusChanged = new Subject<Unit>();

        private static string GetProcessorId()
        {
            try
            {
                ManagementObjectCollection mbsList = null;
                ManagementObjectSearcher mbs = new ManagementObjectSearcher("Select * From Win32_processor");
                mbsList = mbs.Get();
                // IDs are sorted before joining, so the result does not depend on WMI enumeration
                // order: IDs "B" and "A" give "A|B". Processors without an ID are skipped.
                return string.Join("|",mbsList.Cast<ManagementObject>()
                    .Select(mo => mo["ProcessorID"]).Where(x => x != null).Select(x => x.ToString()).OrderBy(x => x).ToList());
         
            }
            catch (Exception)
            {

            }

            return string.Empty;
        }

        private static string GetHardDiskId()
        {
            try
            {
                // Takes the drive letter of the system folder's root: "C:\" splits on ':' into "C"
                // and "\", and "C" is kept.
                var diskPart = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System))
                    .Split(':')
                    .FirstOrDefault();
                // Builds the WMI path for that logical disk, e.g. win32_logicaldisk.deviceid="C:";
                // Get loads its properties before the serial is read.
                ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + diskPart + @":""");
                disk.Get();
               // A missing serial makes ToString throw, and the catch turns that into an empty
               // string.
               return disk["VolumeSerialNumber"].ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static Motherboard GetMotherboardInfo()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
                ManagementObjectCollection information = searcher.Get();
                // Each field takes the first non-null value across all baseboards found,
                // enumerating the collection once per field.
                var serial = information.Cast<ManagementObject>().Select(mo => mo["SerialNumber"]).Where(x => x != null)
                    .Select(x => x.ToString()).FirstOrDefault();
                var manufacturer = information.Cast<ManagementObject>().Select(mo => mo["Manufacturer"]).Where(x => x != null)
                    .Select(x => x.ToString()).FirstOrDefault();
                var model = information.Cast<ManagementObject>().Select(mo => mo["Model"]).Where(x => x != null)
                    .Select(x => x.ToString()).FirstOrDefault();
                var name = information.Cast<ManagementObject>().Select(mo => mo["Name"]).Where(x => x != null)
                    .Select(x => x.ToString()).FirstOrDefault();


                return new Motherboard
                {
                    SerialNumber = serial,
                    Manufacturer = manufacturer,
                    Model = model,
                    Name = name
                };
            }
            catch (Exception)
            {
                // Failure yields empty strings, while the success path can still return null for a
                // property no board reported.
                return new Motherboard { SerialNumber = "", Manufacturer = "", Model = "", Name = "" };
            }
        }

        private static string GetManufacturer()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                ManagementObjectCollection information = searcher.Get();
                // First non-null manufacturer across the computer-system results, or null if none
                // reports one.
                var manufacturer = information.Cast<ManagementObject>().Select(mo => mo["Manufacturer"]).Where(x => x != null).Select(x => x.ToString()).FirstOrDefault();
                foreach (string data in information.Cast<ManagementObject>().SelectMany(mo => mo.Properties.Cast<PropertyData>(), (mo, p) => String.Format("{0}: {1}", p.Name, mo[p.Name])))
                { }
                return manufacturer;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private static string GetModel()
        {
            try
            {
                // Runs its own Win32_ComputerSystem query, separate from the one in
                // GetManufacturer.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                ManagementObjectCollection information = searcher.Get();
                var model = information.Cast<ManagementObject>().Select(mo => mo["Model"]).Where(x => x != null).Select(x => x.ToString()).FirstOrDefault();
                return model;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private Memory GetMemory()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM CIM_OperatingSystem");
                var query = searcher.Get();
                // Each value goes to text and is parsed back to long, with 0 when parsing fails.
                // No null filter is applied, so a null property throws and the catch returns a
                // default Memory for all four values.
                var physicalData = query.Cast<ManagementObject>().Select(mo => mo["TotalVisibleMemorySize"]).Select(x => x.ToString()).FirstOrDefault();
                var virtualData = query.Cast<ManagementObject>().Select(mo => mo["TotalVirtualMemorySize"]).Select(x => x.ToString()).FirstOrDefault();
                var physicalFreeData = query.Cast<ManagementObject>().Select(mo => mo["FreePhysicalMemory"]).Select(x => x.ToString()).FirstOrDefault();
                var virtualFreeData = query.Cast<ManagementObject>().Select(mo => mo["FreeVirtualMemory"]).Select(x => x.ToString()).FirstOrDefault();
                return new Memory()
                {
                    Physical = long.TryParse(physicalData, out var physical) ? physical : 0,
                    Virtual = long.TryParse(virtualData, out var virtualM) ? virtualM : 0,
                    FreePhysical = long.TryParse(physicalFreeData, out var freePhysical) ? freePhysical : 0,
                    FreeVirtual = long.TryParse(virtualFreeData, out var freeVirtual) ? freeVirtual : 0,
                };
            }
            catch (Exception)
            {
                return new Memory();
            }
        }

        private static Nic[] GetNics()
        {
            // One Nic per interface the OS reports, with no filtering; Type is the enum member's
            // name.
            return NetworkInterface.GetAllNetworkInterfaces().Select(a => new Nic
            {
                Id = a.Id,
                Name = a.Name,
                Type = a.NetworkInterfaceType.ToString(),
                Mac = a?.GetPhysicalAddress()?.ToString()
            }).ToArray();
        }

        private static string GetDotNetVersion()
        {
            try
            {
                // Reads Release from the 32-bit view of HKLM. A missing subkey gives a null key,
                // so the release is null and the code falls back to the runtime version; using
                // accepts the null.
                using (RegistryKey registryKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    RegistryView.Registry32)
                    .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                    return CheckFor45PlusVersion((int?) registryKey?.GetValue("Release")) ?? CheckForPre45Version();
            }
            catch (Exception e)
            {
                // The error text itself becomes the ClrVersion value, e.g. when Release is not an
                // int and the cast throws.
                return $"Error getting .net version: {e.Message}";
            }
        }

        /// <summary>
        /// Returns null when there is no release value or it is below every threshold, so the
        /// caller falls back to Environment.Version. For example, 528049 maps to "&gt; 4.8" and
        /// yields "528049 [&gt; 4.8]".
        /// </summary>
        private static string CheckFor45PlusVersion(int? releaseKey)
        {
            if (releaseKey == null) return null;

            var releaseValue = releaseKey.Value;
            var clrFromValue = MapClrVersion(releaseValue);
            if (string.IsNullOrWhiteSpace(clrFromValue))
                return null;

            return $"{releaseValue} [{clrFromValue}]";
        }

        /// <summary>
        /// Thresholds are checked from highest to lowest, so the first match is the highest one
        /// reached: 461808 returns "&gt; 4.7.2", while 461807 falls through to "4.7.1".
        /// </summary>
        private static string MapClrVersion(int versionNumber)
        {
            // Checking the version using >= enables forward compatibility.
            if (versionNumber >= 533320)
                return "> 4.8.1";

            if (versionNumber >= 528040)
                return "> 4.8";

            if (versionNumber >= 461808)
                return "> 4.7.2";

            if (versionNumber >= 461308)
                return "4.7.1";

            if (versionNumber >= 460798)
                return "4.7";

            if (versionNumber >= 394802)
                return "4.6.2";

            if (versionNumber >= 394254)
                return "4.6.1";

            if (versionNumber >= 393295)
                return "4.6";

            if (versionNumber >= 379893)
                return "4.5.2";

            if (versionNumber >= 378675)
                return "4.5.1";

            if (versionNumber >= 378389)
                return "4.5";
            // Values below 378389 have no mapping.
            return null;
        }

        /// <summary>
        /// Version of the runtime the process is running on, used when the registry yields no
        /// mapped release.
        /// </summary>
        private static string CheckForPre45Version() => Environment.Version.ToString();
    }
}
