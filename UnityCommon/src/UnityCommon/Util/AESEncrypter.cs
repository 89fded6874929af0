/*
 * Reads the payload of "COMP" saves: AES decryption, then LZ4 decoding to the stored length.
 */
using System.Security.Cryptography;
using System.Text;

namespace UnityCommon.Util {
public static class AESEncrypter {
    // Scheme: AES-256-CBC with PKCS7 padding; the key and the IV are the first 32 and the next 16
    // bytes of Rfc2898DeriveBytes (PBKDF2, HMAC-SHA1, 1000 rounds) over the UTF-8 password and salt.
    public static byte[] Lz4Decrypt(int length, byte[] data, string password, string salt) {
        byte[] keyIv = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(salt), 1000, HashAlgorithmName.SHA1, 48);
        using (Aes aes = Aes.Create()) {
            aes.Key = keyIv[..32];
            byte[] plain = aes.DecryptCbc(data, keyIv[32..]);
            return LZ4ps.LZ4Codec.Decode32(plain, 0, plain.Length, length);
        }
    }
}
}
