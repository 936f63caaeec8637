// Stand-in for the Rhino.Licensing library (not served here): the validator base that the licence library
// derives from. It accepts a licence only when its XML signature verifies against the public key it is given
// and it has not expired. No private key exists here, so every licence is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Rhino.Licensing
{
    public abstract class AbstractLicenseValidator
    {
        private readonly string _publicKey;

        protected AbstractLicenseValidator(string publicKey)
        {
            _publicKey = publicKey;
        }

        /// <summary>
        /// The licence XML to check; supplied by the derived validator.
        /// </summary>
        protected abstract string License { get; set; }

        public DateTime ExpirationDate { get; private set; }

        public LicenseType LicenseType { get; private set; }

        public Guid UserId { get; private set; }

        public string Name { get; private set; }

        public IDictionary<string, string> LicenseAttributes { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// Throws LicenseNotFoundException when there is no licence text, RhinoLicensingException when the text
        /// is not a licence signed with the public key's pair, and LicenseExpiredException when it has expired.
        /// The details are only filled from a licence whose signature verifies.
        /// </summary>
        public virtual void AssertValidLicense()
        {
            ExpirationDate = DateTime.MinValue;
            LicenseType = LicenseType.None;
            UserId = Guid.Empty;
            Name = null;
            LicenseAttributes = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(License))
            {
                throw new LicenseNotFoundException("No licence text");
            }

            var doc = new XmlDocument { PreserveWhitespace = true };
            try
            {
                doc.LoadXml(License);
            }
            catch (XmlException e)
            {
                throw new RhinoLicensingException("Licence is not XML: " + e.Message);
            }

            if (!HasValidSignature(doc))
            {
                throw new RhinoLicensingException("Licence signature is not valid");
            }

            LoadValues(doc.DocumentElement);
            if (ExpirationDate < DateTime.UtcNow)
            {
                throw new LicenseExpiredException("Licence expired on " + ExpirationDate.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        private bool HasValidSignature(XmlDocument doc)
        {
            var signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
            {
                return false;
            }

            var signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)signatures[0]);
            // The signature must cover the whole document, so that no unsigned part can be added beside it.
            if (signed.SignedInfo.References.Count != 1 || ((Reference)signed.SignedInfo.References[0]).Uri != "")
            {
                return false;
            }

            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(_publicKey);
                try
                {
                    return signed.CheckSignature(rsa);
                }
                catch (CryptographicException)
                {
                    return false;
                }
            }
        }

        private void LoadValues(XmlElement license)
        {
            var id = license.GetAttribute("id");
            var expiration = license.GetAttribute("expiration");
            var type = license.GetAttribute("type");
            var name = license.SelectSingleNode("name");
            if (license.Name != "license" || !Guid.TryParse(id, out var userId)
                || !DateTime.TryParse(expiration, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var expirationDate)
                || !Enum.TryParse(type, out LicenseType licenseType) || name == null)
            {
                throw new RhinoLicensingException("Licence lacks its id, expiration, type or name");
            }

            UserId = userId;
            ExpirationDate = expirationDate;
            LicenseType = licenseType;
            Name = name.InnerText;
            LicenseAttributes = license.Attributes.Cast<XmlAttribute>()
                .Where(a => a.Name != "id" && a.Name != "expiration" && a.Name != "type")
                .ToDictionary(a => a.Name, a => a.Value);
        }
    }
}
