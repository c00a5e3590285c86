/*
 * Provides static AES helpers in ECB mode for one-shot encryption or decryption of a whole buffer
 * or a slice, with PKCS7 padding by default, plus an unpadded encryptor returned to the caller.
 * All four encrypt and decrypt overloads go through transform, which creates and disposes a fresh
 * Aes instance per call.
 */
using System;
using System.Security.Cryptography;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECAesEcb
    {
        public static Action<string> onConsole;

        public static byte[] encrypt(byte[] key, byte[] data, bool padding = true)
        {
            if (onConsole != null) { onConsole($"encrypt(data = {data?.Length ?? 0} bytes, padding = {padding})"); }
            return transform(key, data, 0, data.Length, true, padding);
        }

        /// <summary>
        /// offset and count select a slice; with padding off, count must be a multiple of the
        /// 16-byte block size, or the transform throws.
        /// </summary>
        public static byte[] encrypt(byte[] key, byte[] data, int offset, int count, bool padding = true)
        {
            if (onConsole != null) { onConsole($"encrypt(key, data, offset = {offset}, count = {count}, padding = {padding})"); }
            return transform(key, data, offset, count, true, padding);
        }

        public static byte[] decrypt(byte[] key, byte[] data, bool padding = true)
        {
            if (onConsole != null) { onConsole($"decrypt(data = {data?.Length ?? 0} bytes, padding = {padding})"); }
            return transform(key, data, 0, data.Length, false, padding);
        }

        public static byte[] decrypt(byte[] key, byte[] data, int offset, int count, bool padding = true)
        {
            if (onConsole != null) { onConsole($"decrypt(key, data, offset = {offset}, count = {count}, padding = {padding})"); }
            return transform(key, data, offset, count, false, padding);
        }

        /// <summary>
        /// The caller owns the returned transform. Without padding, every input must be whole
        /// 16-byte blocks, and the key must be 16, 24 or 32 bytes long.
        /// </summary>
        public static ICryptoTransform encryptor(byte[] key)
        {
            if (onConsole != null) { onConsole($"encryptor(key = {key?.Length ?? 0} bytes)"); }
            var aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            return aes.CreateEncryptor();
        }

        /// <summary>
        /// TransformFinalBlock processes the whole range in one call. PKCS7 always adds padding, so
        /// 20 bytes encrypt to 32 and 32 bytes encrypt to 48; decryption with padding strips it
        /// again.
        /// </summary>
        private static byte[] transform(byte[] key, byte[] data, int offset, int count, bool encrypt, bool padding)
        {
            if (onConsole != null) { onConsole($"transform({count} bytes, offset = {offset}, encrypt = {encrypt}, padding = {padding})"); }
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = padding ? PaddingMode.PKCS7 : PaddingMode.None;
                aes.Key = key;
                using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                { return transform.TransformFinalBlock(data, offset, count); }
            }
        }
    }
}
