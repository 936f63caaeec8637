using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using ObriNo.Core.Infrastructure.Logging;
using Rhino.Licensing;

namespace Privenex.Licencing
{
    /// <summary>
    /// Keeps the licence text with its check dates and revoked flag in a JSON file, and reads a licence from
    /// the legacy file (the plain licence XML) while that file is missing. The licence itself is checked by
    /// the Rhino validator against the public key.
    /// </summary>
    public class PrivenexLicenceValidator : AbstractLicenseValidator
    {
        private readonly string _legacyFile;
        private readonly string _file;
        private readonly ILogger _logger;
        private bool _found;
        private bool _revoked;

        public PrivenexLicenceValidator(string publicKey, string legacyFile, string file, ILogger logger)
            : base(publicKey)
        {
            _legacyFile = legacyFile;
            _file = file;
            _logger = logger;
        }

        protected override string License { get; set; }

        public DateTimeOffset LastLicenceCheck { get; private set; }

        public DateTimeOffset LastRenewDate { get; private set; }

        public Version LastLicenceCheckVersion { get; private set; }

        /// <summary>
        /// Reloads the licence and its stats from the file, else from the legacy file.
        /// </summary>
        public void Initialize()
        {
            var stored = Load();
            _found = stored != null;
            stored = stored ?? new StoredLicence();
            License = stored.Licence;
            LastLicenceCheck = stored.LastLicenceCheck;
            LastRenewDate = stored.LastRenewDate;
            LastLicenceCheckVersion = stored.LastLicenceCheckVersion;
            _revoked = stored.Revoked;
        }

        /// <summary>
        /// A revoked licence is refused as revoked whatever else the check finds; the details of a licence that
        /// verifies are still loaded first.
        /// </summary>
        public override void AssertValidLicense()
        {
            try
            {
                base.AssertValidLicense();
            }
            catch (LicenseNotFoundException) when (!_found)
            {
                throw new LicenseFileNotFoundException($"No licence file at {_file} or {_legacyFile}");
            }
            catch (RhinoLicensingException) when (_revoked)
            {
            }

            if (_revoked)
            {
                throw new LicenceRevokedException("Licence has been revoked");
            }
        }

        public void ImportLicence(string licence, DateTimeOffset lastLicenceCheck, DateTimeOffset lastRenewDate)
        {
            Save(new StoredLicence { Licence = licence }, lastLicenceCheck, lastRenewDate);
        }

        public void UpdateStats(DateTimeOffset lastLicenceCheck, DateTimeOffset lastRenewDate)
        {
            Save(Load() ?? new StoredLicence(), lastLicenceCheck, lastRenewDate);
        }

        public void Revoke()
        {
            var stored = Load() ?? new StoredLicence();
            stored.Revoked = true;
            Write(stored);
        }

        private StoredLicence Load()
        {
            if (File.Exists(_file))
            {
                return JsonConvert.DeserializeObject<StoredLicence>(File.ReadAllText(_file)) ?? new StoredLicence();
            }

            if (!string.IsNullOrEmpty(_legacyFile) && File.Exists(_legacyFile))
            {
                _logger.Info(() => "Reading legacy licence file " + _legacyFile);
                return new StoredLicence { Licence = File.ReadAllText(_legacyFile) };
            }

            return null;
        }

        private void Save(StoredLicence stored, DateTimeOffset lastLicenceCheck, DateTimeOffset lastRenewDate)
        {
            stored.LastLicenceCheck = lastLicenceCheck;
            stored.LastRenewDate = lastRenewDate;
            stored.LastLicenceCheckVersion = (Assembly.GetEntryAssembly() ?? typeof(PrivenexLicenceValidator).Assembly).GetName().Version;
            Write(stored);
        }

        private void Write(StoredLicence stored)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(_file));
            Directory.CreateDirectory(folder);
            File.WriteAllText(_file, JsonConvert.SerializeObject(stored, Formatting.Indented));
        }

        private class StoredLicence
        {
            public string Licence { get; set; }
            public DateTimeOffset LastLicenceCheck { get; set; }
            public DateTimeOffset LastRenewDate { get; set; }
            public Version LastLicenceCheckVersion { get; set; }
            public bool Revoked { get; set; }
        }
    }
}
