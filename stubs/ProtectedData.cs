// Stand-in for Windows' data protection (DPAPI, the System.Security.Cryptography.ProtectedData
// package), compiled only when building off Windows. It is not DPAPI: it encrypts with AES-GCM under
// a key derived from the user's name and the optional entropy, so protected text never holds the
// plain value, Unprotect gives it back, and a tampered value throws CryptographicException.
using System.Text;

namespace System.Security.Cryptography
{
    public enum DataProtectionScope
    {
        CurrentUser
    }

    public static class ProtectedData
    {
        private const int NonceSize = 12;
        private const int TagSize = 16;

        public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            var nonce = RandomNumberGenerator.GetBytes(NonceSize);
            var tag = new byte[TagSize];
            var cipher = new byte[userData.Length];
            using (var aes = new AesGcm(DeriveKey(optionalEntropy), TagSize))
            {
                aes.Encrypt(nonce, userData, cipher, tag);
            }
            return [.. nonce, .. tag, .. cipher];
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
        {
            if (encryptedData.Length < NonceSize + TagSize)
                throw new CryptographicException("Datele protejate sunt prea scurte.");

            var plain = new byte[encryptedData.Length - NonceSize - TagSize];
            using var aes = new AesGcm(DeriveKey(optionalEntropy), TagSize);
            aes.Decrypt(encryptedData.AsSpan(0, NonceSize), encryptedData.AsSpan(NonceSize + TagSize),
                encryptedData.AsSpan(NonceSize, TagSize), plain);
            return plain;
        }

        private static byte[] DeriveKey(byte[]? optionalEntropy)
        {
            return SHA256.HashData([.. Encoding.UTF8.GetBytes(Environment.UserName), .. optionalEntropy ?? []]);
        }
    }
}
