/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, producing and accepting Base64 text.
 * Both methods derive the same 256-bit key from the fixed passphrase and salt with PBKDF2, and
 * both use the same fixed IV. Text from Encrypt therefore only decrypts with Decrypt while those
 * three constants stay the same. Encrypt pads with zero bytes, and Decrypt removes no padding but
 * trims trailing NUL characters instead.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


public class Crypto    {

    private static readonly string PasswordHash = "PASSWORD_HASH_PLACEHOLDER";
    private static readonly string SaltKey = "SALT_KEY_PLACEHOLDER";
    private static readonly string VIKey = "IV_PLACEHOLDER16";

    public static string Encrypt(string plainText)
    {
        // Original encrypt and decrypt methods expects and returns strings as a UTF8 encoded bytes, so we need to convert it        
        var plainTextBytes = Encoding.UTF8.GetBytes(plainText);

        // The 32 derived bytes give a 256-bit key, and the IV string must encode to exactly 16
        // ASCII bytes to match the 128-bit block.
        var keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
        var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
        var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
        byte[] cipherTextBytes;

        using (var memoryStream = new MemoryStream())
        {
            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // Writes the final zero-padded block before the buffer is copied; for example, 20
                // UTF-8 bytes become 32 cipher bytes and 44 Base64 characters.
                cryptoStream.FlushFinalBlock();
                cipherTextBytes = memoryStream.ToArray();
                cryptoStream.Close();
            }
            memoryStream.Close();
        }

        return Convert.ToBase64String(cipherTextBytes);
    }


    public static string Decrypt(string encryptedText)
    {
        var cipherTextBytes = Convert.FromBase64String(encryptedText);
        var keyBytes = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
        var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

        var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(VIKey));
        var memoryStream = new MemoryStream(cipherTextBytes);
        var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
        byte[] plainTextBytes = new byte[cipherTextBytes.Length];

        int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
        memoryStream.Close();
        cryptoStream.Close();

        // Strips the zero padding, which also removes any NUL characters that ended the original
        // text.
        return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
    }
}
