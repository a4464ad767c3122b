using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Valbezo.Game
{
    /// <summary>
    /// Keeps text away from prying eyes (the ENV_CRYPTED dictionary of the save, the distant shop file):
    /// AES (CBC, PKCS7 padding) over the UTF-8 bytes of the text, with the key below and a fresh IV written
    /// before the cipher text, the whole in Base64.
    /// </summary>
    public class EncryptorDecryptor
    {
        private static readonly byte[] KEY =
        {
            0x64, 0xCC, 0xE0, 0xA1, 0x03, 0xB0, 0xD0, 0x34, 0xE2, 0x80, 0x72, 0xDA, 0x0B, 0x13, 0x96, 0xA1,
            0xC5, 0x5D, 0x9E, 0xB3, 0x2E, 0x01, 0x83, 0x8F, 0xF6, 0x4D, 0x00, 0xA9, 0x54, 0xF9, 0x91, 0x54
        };
        private const int IV_LENGTH = 16;

        // Refuses bytes that are not UTF-8, so that a cipher text read with the wrong key is not taken for text.
        private static readonly UTF8Encoding STRICT_UTF8 = new UTF8Encoding(false, true);

        private static EncryptorDecryptor _instance = null;
        public static EncryptorDecryptor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EncryptorDecryptor();
                }
                return _instance;
            }
        }

        private EncryptorDecryptor()
        {
        }

        /// <summary>
        /// The text encrypted, in Base64. The text must not be null.
        /// </summary>
        public string EncryptAndBase64(string text)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            // Aes.Create defaults to CBC with PKCS7 padding, and both methods rely on those same
            // defaults.
            using (Aes aes = Aes.Create())
            {
                aes.Key = KEY;
                // A fresh IV on each call makes the same text encrypt differently every time, so
                // stored values cannot be compared in encrypted form.
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // For example, a 5-byte text pads to one 16-byte block; with the IV that makes
                    // 32 bytes, or 44 Base64 characters.
                    byte[] ivAndCipher = new byte[IV_LENGTH + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, ivAndCipher, 0, IV_LENGTH);
                    Buffer.BlockCopy(cipher, 0, ivAndCipher, IV_LENGTH, cipher.Length);
                    return Convert.ToBase64String(ivAndCipher);
                }
            }
        }

        /// <summary>
        /// The text that EncryptAndBase64 gave this Base64 for; null when the input is not such a text
        /// (null, not Base64, too short, or not encrypted with this key), so that callers fall back on their
        /// plain copy.
        /// </summary>
        public string DecryptAndBase64(string base64)
        {
            if (base64 == null)
            {
                Debug.LogWarning("[EncryptorDecryptor] Nothing to decrypt.");
                return null;
            }

            try
            {
                // Trim lets surrounding whitespace or line ends through.
                byte[] ivAndCipher = Convert.FromBase64String(base64.Trim());
                // PKCS7 always gives at least one block, even for empty text, so a valid input
                // holds the IV plus at least 16 more bytes.
                if (ivAndCipher.Length < 2 * IV_LENGTH)
                {
                    Debug.LogWarning("[EncryptorDecryptor] The encrypted text is too short: " + ivAndCipher.Length + " bytes.");
                    return null;
                }

                byte[] iv = new byte[IV_LENGTH];
                Buffer.BlockCopy(ivAndCipher, 0, iv, 0, IV_LENGTH);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = KEY;
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        // A wrong key or altered bytes mostly fail the padding check here and
                        // throw CryptographicException. A cipher length that is not a multiple of
                        // 16 throws too.
                        byte[] plain = decryptor.TransformFinalBlock(ivAndCipher, IV_LENGTH, ivAndCipher.Length - IV_LENGTH);
                        return STRICT_UTF8.GetString(plain);
                    }
                }
            }
            catch (FormatException e)
            {
                Debug.LogWarning("[EncryptorDecryptor] Not Base64: " + e.Message);
            }
            catch (CryptographicException e)
            {
                Debug.LogWarning("[EncryptorDecryptor] Cannot decrypt: " + e.Message);
            }
            catch (DecoderFallbackException e)
            {
                Debug.LogWarning("[EncryptorDecryptor] The decrypted bytes are not text: " + e.Message);
            }
            return null;
        }
    }
}
