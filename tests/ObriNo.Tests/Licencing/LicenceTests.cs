/*
 * Exercises RhinoLicense and LicenceServiceClient in a new temporary folder that holds a legacy
 * licence path and a JSON licence path, and no test places a signed licence there. xUnit builds a
 * new instance for each test, so each test gets its own folder, and Dispose deletes it recursively
 * afterwards. The tests cover the status text and the wrapped exception for a missing, unsigned,
 * tampered, revoked or unreadable licence. They also check that stats survive a refused licence,
 * read this machine's details, and redeem an access code against a local server on a free port or
 * against no server at all.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ObriNo.Core.Infrastructure.Logging;
using Privenex.Licencing;
using Rhino.Licensing;
using Xunit;

namespace ObriNo.Tests.Licencing
{
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// The folder is created when the field is initialised, so it exists before any test body
        /// runs. The GUID in N format gives each instance a folder of its own.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        private string LegacyFile => Path.Combine(_dir, "licence.lic");

        private string LicenceFile => Path.Combine(_dir, "licence.json");

        /// <summary>
        /// Each call builds a new RhinoLicense over the same two paths. A second instance therefore
        /// sees only what an earlier one wrote to disk, which the revoke and stats tests rely on.
        /// </summary>
        private RhinoLicense Licence() => new RhinoLicense(NullLogger.Instance, LegacyFile, LicenceFile, LicenceType.Scanning);

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Carries no Signature element, and the tests below expect it to be refused wherever it is
        /// written or imported.
        /// </summary>
        private const string Unsigned =
            "<license id=\"5f0a8f44-2e7b-4a53-9d0b-6f1c2f7e9a11\" expiration=\"2099-01-01T00:00:00.0000000\" type=\"Standard\"><name>Track</name></license>";

        // A well-formed enveloped signature whose digest and value match nothing.
        private static readonly string Tampered = Unsigned.Replace("</license>",
            "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>" +
            "<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />" +
            "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" /><Reference URI=\"\"><Transforms>" +
            "<Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>" +
            "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>" + Convert.ToBase64String(new byte[20]) +
            "</DigestValue></Reference></SignedInfo><SignatureValue>" + Convert.ToBase64String(new byte[512]) +
            "</SignatureValue></Signature></license>");

        [Fact]
        public void ValidateWithNoLicenceFileReportsNotFound()
        {
            var licence = Licence();
            var changes = 0;
            // Counts StatusChanged notifications so the test can check that one failed Validate
            // raises exactly one.
            licence.StatusChanged.Subscribe(_ => changes++);

            var e = Assert.Throws<LicenseException>(() => licence.Validate());

            // The not-found cause arrives wrapped in a LicenseException, so the test checks the
            // inner exception.
            Assert.IsType<LicenseFileNotFoundException>(e.InnerException);
            Assert.Equal("No license found", licence.Status);
            Assert.False(licence.IsValid);
            Assert.Equal(1, changes);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnUnsignedOrTamperedLicenceFileIsRefused(bool tampered)
        {
            var licence = Licence();
            var client = new LicenceServiceClient(licence, "http://127.0.0.1:1/", NullLogger.Instance);

            // Both inputs are refused in the same way: one has no signature, and the other has a
            // signature whose digest and value are zero bytes.
            Assert.Throws<LicenseException>(() => client.ImportFromFile(tampered ? Tampered : Unsigned));

            // After the refusal the client reports no valid licence and has no licence name.
            Assert.Equal("No valid license found", client.LicenceStatus);
            Assert.False(client.IsLicenceValid);
            Assert.Null(client.LicenceName);
        }

        [Fact]
        public async Task RedeemingAnAccessCodeIsRefusedWithTheServersReason()
        {
            var port = FreePort.Next();
            // The server gets a releases file inside this test's folder, so Dispose removes it
            // along with everything else.
            using (var server = new PrivenexServer.Server(port, Path.Combine(_dir, "releases.json")))
            {
                server.Start();
                var client = new LicenceServiceClient(Licence(), $"http://127.0.0.1:{port}/", NullLogger.Instance);

                var (success, message) = await client.RedeemAccessCode("ABCD-1234");

                Assert.False(success);
                // The server's refusal text is passed through in the returned message rather than
                // replaced by a generic one.
                Assert.Contains("Access code 'ABCD-1234' is not valid", message);
                // A refused redemption leaves no licence.json behind.
                Assert.False(File.Exists(LicenceFile));
            }
        }

        [Fact]
        public void GetMachineInfoReturnsThisMachinesDetails()
        {
            var info = Licence().GetMachineInfo();

            Assert.Equal(Environment.MachineName, info.MachineName);
            Assert.Equal(Environment.OSVersion.ToString(), info.OsVersion);
            Assert.Contains(info.Nics, n => n.Type == "Loopback");
            // The hardware fields are checked only on Mono, where they are expected to be empty or
            // zero. On other runtimes only the name, the OS version and a loopback adapter are
            // checked.
            if (Type.GetType("Mono.Runtime") != null)
            {
                Assert.Equal("", info.ProcessorId);
                Assert.Equal("", info.PrimaryDiskId);
                Assert.Equal("", info.Motherboard.SerialNumber);
                Assert.Equal(0, info.Memory.Physical);
            }
        }

        [Fact]
        public void ARevokedLicenceStaysRevoked()
        {
            // Revoke throws because the unsigned licence is refused, yet the revocation persists.
            // A new instance then fails with LicenceRevokedException and the revoked status, not
            // with the plain refusal.
            File.WriteAllText(LegacyFile, Unsigned);

            Assert.Throws<LicenseException>(() => Licence().Revoke());
            var again = Licence();
            var e = Assert.Throws<LicenseException>(() => again.Validate());

            Assert.IsType<LicenceRevokedException>(e.InnerException);
            Assert.Equal("Licence has been revoked", again.Status);
        }

        [Fact]
        public void StatsAreKeptThoughTheLicenceIsRefused()
        {
            // The check and renew times differ by a month, so a swapped write would fail the
            // asserts.
            var check = new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.Zero);
            var renew = new DateTimeOffset(2024, 4, 1, 10, 0, 0, TimeSpan.Zero);
            File.WriteAllText(LegacyFile, Unsigned);

            // UpdateStats throws on the unsigned licence, but the stats are still written. A new
            // instance reads them back while its status remains the ordinary refusal.
            Assert.Throws<LicenseException>(() => Licence().UpdateStats(check, renew));
            var again = Licence();
            Assert.Throws<LicenseException>(() => again.Validate());

            Assert.Equal(check, again.LastLicenceCheck);
            Assert.Equal(renew, again.LastRenewDate);
            Assert.NotNull(again.LastLicenceCheckVersion);
            Assert.Equal("No valid license found", again.Status);
        }

        [Fact]
        public async Task OnlyAnUnreadableLicenceAsksForRevalidation()
        {
            var client = new LicenceServiceClient(Licence(), "http://127.0.0.1:1/", NullLogger.Instance);
            // With no file, the tuple's third element is false. A file that does not parse as JSON
            // gives "Unable to read license" and sets it to true.
            Assert.Equal((false, "No license found", false), await client.ValidateLocalLicence());

            File.WriteAllText(LicenceFile, "{ not json");
            Assert.Equal((false, "Unable to read license", true), await client.ValidateLocalLicence());
        }

        [Fact]
        public async Task RedeemingWithNoServerReportsIt()
        {
            // FreePort.Next stops its probe listener before returning the port, so nothing answers
            // there and the message reports that the server could not be contacted.
            var client = new LicenceServiceClient(Licence(), $"http://127.0.0.1:{FreePort.Next()}/", NullLogger.Instance);

            var (success, message) = await client.RedeemAccessCode("ABCD-1234");

            Assert.False(success);
            Assert.StartsWith("Unable to contact the licence server", message);
        }
    }
}
