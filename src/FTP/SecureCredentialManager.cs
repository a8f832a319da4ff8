using System;
using System.Security.Cryptography;
using System.Text;

namespace FreeCommander.Core.FTP
{
    /// <summary>
    /// Protects saved passwords with Windows' data protection for the current user; the protected
    /// bytes are kept as Base64 text.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class SecureCredentialManager
    {
        public static string EncryptSecret(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;

            var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// A value that is not Base64 or cannot be decrypted gives an empty password.
        /// </summary>
        public static string DecryptSecret(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return string.Empty;

            try
            {
                var plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                return string.Empty;
            }
        }
    }
}
