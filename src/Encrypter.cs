/// <summary>
/// Provides request cryptography helpers: Rijndael encryption and decryption of strings with a
/// caller-supplied key and IV, RSA encryption of bytes under a public key built from the static
/// modulus and exponent fields, and an MD5 hex digest of a string with a fixed key appended. The
/// methods share only those static fields and need no particular call order.
/// </summary>
public static class Encrypter {
    const string RequestMD5Key = "REQUEST_SIGNING_KEY_PLACEHOLDER";
    static byte[] RSARequestExponent = new byte[] { 0x01, 0x00, 0x01 };
    // Server RSA public key modulus goes here.
    static byte[] RSARequestModulus = new byte[] { 0x00 };
    /// <summary>
    /// Key and IV lengths must match keySize and blockSize in bits; with the 256 defaults, both are
    /// 32 bytes. The StreamWriter encodes the text as UTF-8.
    /// </summary>
    public static byte[] EnctrypRijndael(string input, byte[] key, byte[] IV, int keySize = 0x100, int blockSize = 0x100) {
        byte[] result = null;
        using (var algorithm = System.Security.Cryptography.Rijndael.Create()) {
            algorithm.KeySize = keySize;
            algorithm.BlockSize = blockSize;
            algorithm.Key = key;
            algorithm.IV = IV;
            var encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV);
            using (System.IO.MemoryStream encryptStream = new System.IO.MemoryStream()) {
                using (System.Security.Cryptography.CryptoStream csencrypt = new System.Security.Cryptography.CryptoStream(encryptStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write)) {
                    using (System.IO.StreamWriter swEncrypt = new System.IO.StreamWriter(csencrypt)) {
                        swEncrypt.Write(input);
                    }
                    // Read only after the writer's using block ends, because disposing the writer
                    // closes the CryptoStream, which writes the final padded block.
                    result = encryptStream.ToArray();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Recovers the text only with the same key, IV, key size and block size used to encrypt; a
    /// mismatch typically fails during padding removal with a CryptographicException.
    /// </summary>
    public static string DecryptRijndael(byte[] cipherText, byte[] Key, byte[] IV, int keySize = 0x100, int blockSize = 0x100) {
        string result = null;
        using (var algorithm = System.Security.Cryptography.Rijndael.Create()) {
            algorithm.KeySize = keySize;
            algorithm.BlockSize = blockSize;
            algorithm.Key = Key;
            algorithm.IV = IV;
            var decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);
            using (System.IO.MemoryStream decryptStream = new System.IO.MemoryStream(cipherText)) {
                using (System.Security.Cryptography.CryptoStream csdecrypt = new System.Security.Cryptography.CryptoStream(decryptStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read)) {
                    using (System.IO.StreamReader srEncrypt = new System.IO.StreamReader(csdecrypt)) {
                        result = srEncrypt.ReadToEnd();
                    }
                }
            }
        }
        return result;
    }
    
    public static byte[] EncryptRSA(byte[] input) {
        var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
        System.Security.Cryptography.RSAParameters rsaKeyInfo = new System.Security.Cryptography.RSAParameters();
        rsaKeyInfo.Modulus = RSARequestModulus;
        rsaKeyInfo.Exponent = RSARequestExponent;

        rsa.ImportParameters(rsaKeyInfo);
        // Passing true selects OAEP padding, which caps input length below the modulus size; for
        // example, a 256-byte modulus accepts at most 214 bytes.
        byte[] result = rsa.Encrypt(input, true);
        return result;
    }

    public static string CalculateMD5Hash(string input) {
        System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
        // The key is appended after the input, and ASCII encoding turns non-ASCII characters into
        // '?' before hashing.
        byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input + RequestMD5Key);
        byte[] hash = md5.ComputeHash(inputBytes);
        
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < hash.Length; i++) {
            // The x2 format gives two lowercase hex digits per byte, so the 16-byte digest becomes
            // 32 characters; byte 10 becomes "0a".
            sb.Append(hash[i].ToString("x2"));
        }
        
        return sb.ToString();
    }
}
