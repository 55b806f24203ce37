/*
 * Windows security checks: the Administrator role, the signer certificate and strong-name public
 * key of a file, thumbprint comparison, and VerifyCert. VerifyCert combines several of these. It
 * requires that the file's signer certificate can be read and carries an expected organization
 * name. The certificate must then pass chain validation with online revocation checks. Finally,
 * the file's Authenticode signature must be trusted by WinVerifyTrust, a step that is reached only
 * when the earlier checks pass.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Intel.IntelConnect.Utils
{
    public static class SecurityUtils
    {
        public static bool IsRunningAsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            // Under UAC, an administrator account running without elevation has a filtered token,
            // so this returns false for it.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        public static X509Certificate2? GetCertificateFromExe(string exePath)
        {
            try
            {
                // For a signed file, this reads the signer's certificate without checking the
                // signature. Any failure, such as an unsigned or missing file, becomes null.
                return new X509Certificate2(exePath);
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
                // Throws for a file that is not a managed assembly or cannot be read. The catch
                // below turns that into null.
                var name = AssemblyName.GetAssemblyName(assemblyPath);
                var publicKey = name.GetPublicKey() ?? Array.Empty<byte>();

                // A null or empty key means the assembly has no strong name, which is reported as
                // null, the same as a failure.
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

        /// <summary>
        /// Returns true only when every check passes. A missing or unreadable certificate, or any
        /// other organization name, gives false. The name is compared exactly, including case.
        /// </summary>
        public static bool VerifyCert(string remoteFile, Action<string> logWarn)
        {
            var result = false; 

            var hubCert = SecurityUtils.GetCertificateFromExe(remoteFile);

                if (hubCert != null)
            {
                var orgName = SecurityUtils.GetOrganizationName(hubCert);

                if (orgName == "Intel Corporation")
                    result = SecurityUtils.IsCertificateValid(hubCert) && SecurityUtils.IsAuthenticodeSignatureTrusted(remoteFile);
            }

            return result;

         }


        public static string? GetOrganizationName(X509Certificate2 cert)
        {
            // Extract the organization name from the certificate's subject
            foreach (var rdn in cert.SubjectName.EnumerateRelativeDistinguishedNames())
            {
                // The first Organization attribute found is returned. If the subject has none, the
                // method returns null.
                if (rdn.GetSingleElementType()?.Value == "2.5.4.10") // OID for "Organization"
                {
                    return rdn.GetSingleElementValue();
                }
            }

            return null;
        }

        public static bool IsCertificateValid(X509Certificate2 cert)
        {
            // Construct a chain to check the certificate's validity
            using (X509Chain chain = new X509Chain())
            {
                // Online revocation checks on every chain element need network access. Because no
                // verification flags are set, an unknown revocation status makes Build return
                // false.
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                chain.ChainPolicy.VerificationTime = DateTime.Now;

                return chain.Build(cert);
            }
        }

        /// <summary>
        /// Returns 0 when the file's signature is trusted. Any other value means the check failed.
        /// </summary>
        [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// The sequential layout must keep the native field order. pFile sits in the slot that
        /// dwUnionChoice selects, and cbStruct gives the size of the structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// hFile is left at zero, so the file is found through pcwszFilePath alone, which is
        /// marshalled as a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        // Checks the file's own Authenticode signature (WINTRUST_ACTION_GENERIC_VERIFY_V2), not only its signer
        public static bool IsAuthenticodeSignatureTrusted(string filePath)
        {
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(), pcwszFilePath = filePath };
            IntPtr pFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
            try
            {
                // StructureToPtr allocates a native copy of the path string. DestroyStructure in
                // the finally block releases it, and must run before FreeHGlobal releases the
                // block that holds it.
                Marshal.StructureToPtr(fileInfo, pFileInfo, false);
                Guid actionId = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
                // no UI (2), no revocation check (0: the chain check does it), a file (1), verify (1)
                var winTrustData = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                    dwUIChoice = 2,
                    fdwRevocationChecks = 0,
                    dwUnionChoice = 1,
                    pFile = pFileInfo,
                    dwStateAction = 1
                };
                // This verify call leaves a state handle in hWVTStateData. The second call, below,
                // needs that handle to release the state.
                int result = WinVerifyTrust(new IntPtr(-1), ref actionId, ref winTrustData);

                // close the state (2)
                winTrustData.dwStateAction = 2;
                WinVerifyTrust(new IntPtr(-1), ref actionId, ref winTrustData);
                // Only the result of the first call decides trust. The result of the closing call
                // is ignored.
                return result == 0;
            }
            finally
            {
                Marshal.DestroyStructure<WINTRUST_FILE_INFO>(pFileInfo);
                Marshal.FreeHGlobal(pFileInfo);
            }
        }
    }
}
