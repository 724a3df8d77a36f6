// Stand-in for the maker's licence library MzAlmChecker, which cannot be had. It hashes passwords
// and computes this machine's fingerprint for real; its licence check refuses every code.
using System;
using System.Security.Cryptography;
using System.Text;

namespace MzAlmChecker
{
    public static class MzAlmChecker
    {
        /// <summary>
        /// One-way hash of a password: SHA-256 of its UTF-8 bytes, as upper-case hex.
        /// </summary>
        public static string GetCodedPassword(string password)
        {
            return GetHexHash(password ?? string.Empty);
        }

        public static string GetComputerFingerprint()
        {
            return GetHexHash(Environment.MachineName + ";" + Environment.ProcessorCount + ";" + Environment.OSVersion);
        }

        /// <summary>
        /// The maker's licence server and keys are not to be had: every licence code is refused.
        /// </summary>
        public static bool GetLicenseInfo(string code, string computerFingerprint,
                                          out string enterpriseEin, out string hostComputerHexFingerPrint,
                                          out int numLogicalProcessors, out int numProcessorCores,
                                          out string moduleName, out int firstProductMajorVersion,
                                          out int lastProductMajorVersion, out int firstProductMinorVersion,
                                          out int lastProductMinorVersion, out int maxConcurrentUsers,
                                          out DateTime expirationDate)
        {
            enterpriseEin = string.Empty;
            hostComputerHexFingerPrint = string.Empty;
            numLogicalProcessors = 0;
            numProcessorCores = 0;
            moduleName = string.Empty;
            firstProductMajorVersion = 0;
            lastProductMajorVersion = 0;
            firstProductMinorVersion = 0;
            lastProductMinorVersion = 0;
            maxConcurrentUsers = 0;
            expirationDate = DateTime.MinValue;
            return false;
        }

        private static string GetHexHash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
