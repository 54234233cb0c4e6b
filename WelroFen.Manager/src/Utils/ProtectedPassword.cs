using System;
using System.Security;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace WelroFen.Manager.Utils
{
    /// <summary>
    /// Encrypts short settings with the Windows Data Protection API for this machine, stored as
    /// Base64.
    /// </summary>
    public class ProtectedPassword
    {
        /// <summary>
        /// The same entropy must be used to decrypt; changing it makes every stored value
        /// unreadable.
        /// </summary>
        private static byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        //Encrypting Strings and storing as an encrypted string
        public static string EncryptString(SecureString input)
        {
            return Convert.ToBase64String(
                ProtectedData.Protect(
                    Encoding.Unicode.GetBytes(ToInsecureString(input)),
                    entropy,
                    DataProtectionScope.LocalMachine));
        }

        /// <summary>
        /// Returns an empty SecureString for null, empty, non-Base64 or unreadable input, never
        /// throwing; callers treat empty as "not encrypted".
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
                else
                {
                    return ToSecureString(encryptedData);
                }
            }
            catch
            {
                return new SecureString();
            }
        }


        //converting between Insecure and SecureString
        public static SecureString ToSecureString(string input)
        {
            SecureString secureString = new SecureString();
            // A null input throws here.
            foreach (char c in input)
            {
                secureString.AppendChar(c);
            }
            secureString.MakeReadOnly();
            return secureString;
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
                // Zeroes the unmanaged copy; the returned managed string still holds the text.
                Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
    }
}
