using System;
using System.Linq;
using System.Text;

namespace WelroFen.Repository.Utils
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Wraps machine-bound DPAPI encryption of passwords stored as Base64 text in config files.
    /// </summary>
    public class ProtectedPassword
    {
        // WARNING: do not change this from release to release, otherwise existing ConfigFiles with encrypted 
        // password would not be readable!

        private static byte[] entropy
                        = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        public static string EncryptString(System.Security.SecureString input)
        {
            // LocalMachine scope lets any account on this machine decrypt the value, but the
            // ciphertext cannot be read on another machine.
            byte[] encryptedData = System.Security.Cryptography.ProtectedData.Protect(
                System.Text.Encoding.Unicode.GetBytes(ProtectedPassword.ToInsecureString(input)),
                ProtectedPassword.entropy,
                System.Security.Cryptography.DataProtectionScope.LocalMachine);
            // Base64 keeps the binary ciphertext storable as text in a config file.
            return Convert.ToBase64String(encryptedData);
        }

        public static System.Security.SecureString DecryptString(string encryptedData)
        {
            try
            {
                // Null or empty input skips decryption. Null then throws inside ToSecureString and
                // is caught, so both cases yield an empty SecureString.
                if (!string.IsNullOrEmpty(encryptedData))
                {
                    byte[] decryptedData = System.Security.Cryptography.ProtectedData.Unprotect(
                        Convert.FromBase64String(encryptedData),
                        ProtectedPassword.entropy,
                        System.Security.Cryptography.DataProtectionScope.LocalMachine);

                    return ProtectedPassword.ToSecureString(System.Text.Encoding.Unicode.GetString(decryptedData));
                }

                return ProtectedPassword.ToSecureString(encryptedData);
            }
            catch
            {
                // Bad Base64, wrong machine or wrong entropy all yield an empty SecureString, so
                // callers cannot tell a failure from an empty password.
                return new SecureString();
            }
        }

        public static System.Security.SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // Read-only makes any later AppendChar on the result throw.
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(System.Security.SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // Zeroes the unmanaged BSTR copy even if the conversion throws; the returned
                // managed string still holds the plain text.
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
    }
}
