using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace WelroFen.Repository.SmartSales.Utils
{
    public class ProtectedPassword
    {
        /// <summary>
        /// This entropy must match the one used to encrypt, otherwise Unprotect fails.
        /// </summary>
        private static readonly byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        public static string EncryptString(SecureString input)
        {
            // LocalMachine scope lets any account on the same machine decrypt the value, but it
            // cannot be decrypted on another machine.
            byte[] encryptedData = ProtectedData.Protect(
                Encoding.Unicode.GetBytes(ToInsecureString(input)),
                entropy,
                DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Any failure, including text that is not Base64, gives an empty SecureString instead of
        /// an exception; callers treat that as plain text.
        /// </summary>
        public static SecureString DecryptString(string encryptedData)
        {
            try
            {
                if (!string.IsNullOrEmpty(encryptedData))
                {
                    byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.LocalMachine);
                    return ToSecureString(Encoding.Unicode.GetString(decryptedData));
                }

                // A null or empty input is passed on here, and a null input makes ToSecureString
                // throw, which also ends in the empty result.
                return ToSecureString(encryptedData);
            }
            catch
            {
                return new SecureString();
            }
        }

        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // The returned SecureString is read-only.
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // The BSTR is zeroed before it is freed, although the managed string that is
                // returned remains in memory.
                Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
    }
}
