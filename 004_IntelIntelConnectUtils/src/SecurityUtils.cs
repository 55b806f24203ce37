using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Reflection;

namespace Intel.IntelConnect.Utils
{
    public static class SecurityUtils
    {
        public static bool IsRunningAsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        public static X509Certificate2? GetCertificateFromExe(string exePath)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(exePath);
                return cert;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool AreCertificatesEqual(X509Certificate2 cert1, X509Certificate2 cert2)
        {
            // Compare certificate thumbprints for equality
            return cert1.Thumbprint.Equals(cert2.Thumbprint, StringComparison.OrdinalIgnoreCase);
        }

        public static byte[]? GetAssemblySnk(string assemblyPath)
        {
            try
            {
                var name = AssemblyName.GetAssemblyName(assemblyPath);
                var publicKey = name.GetPublicKey() ?? Array.Empty<byte>();

                if (publicKey == null || publicKey.Length == 0)
                {
                    return null;
                }

                return publicKey;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool VerifyCert(string remoteFile, Action<string> logWarn)
        {
            var result = false; 

            var hubCert = SecurityUtils.GetCertificateFromExe(remoteFile);

                if (hubCert != null)
            {
                var orgName = SecurityUtils.GetOrganizationName(hubCert);

                if (orgName == "Intel Corporation")
                    result = SecurityUtils.IsCertificateValid(hubCert);
            }

            return result;

         }


        public static string? GetOrganizationName(X509Certificate2 cert)
        {
            // Extract the organization name from the certificate's subject
            string[] subjectParts = cert.Subject.Split(',');

            foreach (string part in subjectParts)
            {
                string trimmedPart = part.Trim();
                if (trimmedPart.StartsWith("O=", StringComparison.OrdinalIgnoreCase))
                {
                    return trimmedPart.Substring(2);
                }
            }

            return null;
        }

        public static bool IsCertificateValid(X509Certificate2 cert)
        {
            // Construct a chain to check the certificate's validity
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                chain.ChainPolicy.VerificationTime = DateTime.Now;

                bool isValid = chain.Build(cert);
                return isValid;
            }
        }
    }
}
