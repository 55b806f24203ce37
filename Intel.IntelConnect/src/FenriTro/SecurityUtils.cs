/*
 * Checks executables for a trusted code signature. VerifyCert first loads the embedded signing
 * certificate and matches its subject organization against an expected name. Only after that does
 * it ask WinVerifyTrust whether the Authenticode signature is trusted. Failures come back as false
 * with a message to the caller's logWarn callback, not as exceptions. Other helpers compare
 * certificates by thumbprint, read an assembly's strong-name public key and build an X509 chain
 * with online revocation checks.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Intel.IntelConnect.FenriTro
{
    public static class SecurityUtils
    {
        /// <summary>
        /// Passed as the window handle to WinVerifyTrust; together with WTD_UI_NONE, no dialog is
        /// shown.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        private static readonly Guid WinTrustActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const string OrganizationOid = "2.5.4.10"; // OID for "Organization"
        private const string OrganizationNameExpected = "Intel Corporation";
        /// <summary>
        /// These are values for WINTRUST_DATA fields: no UI, no revocation checks, a file subject,
        /// and the verify and close state actions, which are used as a pair.
        /// </summary>
        const uint WTD_UI_NONE = 2;
        const uint WTD_REVOKE_NONE = 0;
        const uint WTD_CHOICE_FILE = 1;
        const uint WTD_STATEACTION_VERIFY = 1;
        const uint WTD_STATEACTION_CLOSE = 2;

        [DllImport("wintrust.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, ref WINTRUST_DATA pWVTData);

        public static X509Certificate2 GetCertificateFromExe(string exePath)
        {
            try
            {
                // Reads the signer certificate embedded in the file; any load failure, such as an
                // unsigned or missing file, yields null.
                return new X509Certificate2(exePath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool AreCertificatesEqual(X509Certificate2 cert1, X509Certificate2 cert2)
        {
            // Thumbprints are hex strings, so letter case is ignored when they are compared.
            return cert1.Thumbprint.Equals(cert2.Thumbprint, StringComparison.OrdinalIgnoreCase);
        }

        public static byte[] GetAssemblySnk(string assemblyPath)
        {
            try
            {
                // Reads the assembly metadata from the file. A file that is not an assembly throws
                // and gives null, and an empty public key (no strong name) also maps to null.
                var assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                var snk = assemblyName.GetPublicKey() ?? [];
                return snk is null || snk.Length == 0 ? null : snk;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool VerifyCert(string remoteFile, Action<string> logWarn)
        {
            bool isValid = false;
            var certificate = GetCertificateFromExe(remoteFile);
            if (certificate != null)
            {
                var OrgName = GetOrganizationName(certificate);
                // The organization check runs first, so WinVerifyTrust is reached only for files
                // whose signer names the expected organization; string equality here is ordinal
                // and case-sensitive.
                if (OrgName == OrganizationNameExpected)
                {
                    isValid = IsAuthenticodeSignatureTrusted(remoteFile);
                }
                else
                {
                    logWarn($"Certificate organization mismatch: expected '{OrganizationNameExpected}', got '{OrgName}' in file: {remoteFile}");
                }
            }
            else
            {
                logWarn("No valid certificate found in file: " + remoteFile);
            }
            return isValid;
        }

        public static string GetOrganizationName(X509Certificate2 cert)
        {
            // Returns the value of the first O= attribute in the subject, or null when the subject
            // has none.
            foreach (var rdn in cert.SubjectName.EnumerateRelativeDistinguishedNames())
            {
                if (rdn.GetSingleElementType()?.Value == OrganizationOid)
                {
                    return rdn.GetSingleElementValue();
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a chain at the current local time and checks revocation online for every
        /// certificate in it; Build returns false on any chain error.
        /// </summary>
        public static bool IsCertificateValid(X509Certificate2 cert)
        {
            using var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
            chain.ChainPolicy.VerificationTime = DateTime.Now;
            return chain.Build(cert);
        }

        /// <summary>
        /// Managed mirror of the native WINTRUST_DATA; the field order and sizes must match the
        /// native layout because the struct is passed by reference.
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
        /// Marshalled into unmanaged memory so WINTRUST_DATA.pFile can point to it; during
        /// marshalling the path becomes a native UTF-16 string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        public static bool IsAuthenticodeSignatureTrusted(string filePath)
        {
            var fileInfo = new WINTRUST_FILE_INFO
            {
                cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
                pcwszFilePath = filePath
            };

            IntPtr pFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));

            try
            {
                // fDeleteOld is false because the buffer is freshly allocated and holds nothing to
                // release.
                Marshal.StructureToPtr(fileInfo, pFileInfo, false);

                Guid actionId = WinTrustActionGenericVerifyV2;
                WINTRUST_DATA winTrustData = new()
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFileInfo,
                    dwStateAction = WTD_STATEACTION_VERIFY
                };

                // A result of 0 means the signature verified and is trusted; any other value,
                // including the one for an unsigned file, counts as failure.
                int result = WinVerifyTrust(INVALID_HANDLE_VALUE, ref actionId, ref winTrustData);

                // Cleanup
                winTrustData.dwStateAction = WTD_STATEACTION_CLOSE;
                // The verify call leaves state in hWVTStateData, and this second call with the
                // close action releases it; its result is ignored.
                WinVerifyTrust(INVALID_HANDLE_VALUE, ref actionId, ref winTrustData);

                return result == 0;
            }
            finally
            {
                // DestroyStructure frees the native path string that StructureToPtr allocated,
                // before the buffer itself is freed.
                Marshal.DestroyStructure(pFileInfo, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pFileInfo);
            }
        }
    }
}
