/*
 * Runs one set of checks against two SecurityUtils implementations, FenriTro and Utils, by picking
 * delegates per theory row. Certificates are self-signed, made with a new RSA key on each call and
 * written to temporary files as DER. Files that carry no certificate or no public key must read as
 * null, and VerifyCert must refuse unsigned files, files from another organization and self-signed
 * certificates.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;
using FenriTro = Intel.IntelConnect.FenriTro.SecurityUtils;
using Utils = Intel.IntelConnect.Utils.SecurityUtils;

namespace IntelConnect.Tests
{
    public class SecurityUtilsTests
    {
        /// <summary>
        /// A new key per call means two files with the same organization hold different
        /// certificates, which the inequality check relies on. Validity runs from a day before now
        /// to a day after.
        /// </summary>
        private static string CertificateFile(string organization, string commonName = "Test")
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN={commonName}, O={organization}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, certificate.Export(X509ContentType.Cert));
            return file;
        }

        /// <summary>
        /// An empty temporary file, which carries no certificate.
        /// </summary>
        private static readonly string NotSigned = Path.GetTempFileName();
        /// <summary>
        /// The core library assembly, which carries a public key.
        /// </summary>
        private static readonly string StrongNamed = typeof(object).Assembly.Location;

        [Theory]
        [InlineData(true)]   // FenriTro
        [InlineData(false)]  // Utils
        public void CertificatesAndPublicKeysAreRead(bool fenriTro)
        {
            Func<string, X509Certificate2> read = fenriTro ? FenriTro.GetCertificateFromExe : Utils.GetCertificateFromExe;
            Func<X509Certificate2, X509Certificate2, bool> areEqual = fenriTro ? FenriTro.AreCertificatesEqual : Utils.AreCertificatesEqual;
            Func<string, byte[]> publicKey = fenriTro ? FenriTro.GetAssemblySnk : Utils.GetAssemblySnk;
            var intel = CertificateFile("Intel Corporation");
            var certificate = read(intel);

            Func<X509Certificate2, string> organization = fenriTro ? FenriTro.GetOrganizationName : Utils.GetOrganizationName;
            Assert.Equal("Intel Corporation", organization(certificate));
            // a quoted common name holding a comma and an organization-like fragment
            Assert.Equal("Other Corporation", organization(read(CertificateFile("Other Corporation", "\"Test, O=Intel Corporation, Lab\""))));
            Assert.True(areEqual(certificate, read(intel)));
            // Same organization but a different key, so the certificates are not equal.
            Assert.False(areEqual(certificate, read(CertificateFile("Intel Corporation"))));
            Assert.Null(read(NotSigned));
            Assert.NotNull(publicKey(StrongNamed));
            // A certificate file is not an assembly, so no public key is read.
            Assert.Null(publicKey(intel));
        }

        [Fact]
        public void VerifyCertRefusesFilesNotSignedByIntel()
        {
            var warnings = new List<string>();
            var other = CertificateFile("Other Corporation");

            Assert.False(FenriTro.VerifyCert(NotSigned, warnings.Add));
            Assert.False(FenriTro.VerifyCert(other, warnings.Add));
            // Two warnings, in order: a missing certificate, then the wrong organization.
            Assert.Collection(warnings,
                warning => Assert.StartsWith("No valid certificate", warning),
                warning => Assert.StartsWith("Certificate organization mismatch", warning));

            Assert.False(Utils.VerifyCert(NotSigned, warnings.Add));
            Assert.False(Utils.VerifyCert(other, warnings.Add));
            // The expected organization alone is not enough, because a self-signed certificate has
            // no trusted chain. The warnings Utils adds are not checked.
            Assert.False(Utils.VerifyCert(CertificateFile("Intel Corporation"), warnings.Add)); // self-signed: no trusted chain
        }
    }
}
