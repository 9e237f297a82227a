/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, using the fixed key and IV
 * held in this class. Encrypt turns the text into UTF-8 bytes, encrypts them and returns Base64.
 * Decrypt reverses those steps, so it only accepts strings made by Encrypt with the same key and
 * IV. Each call builds a new AesManaged through GetAesManagerd, so calls share no state.
 */
using System.Security.Cryptography;
using System.Text;
using System;

public static class AesManager
{

	/// <summary> 暗号化初期化ベクトル.</summary>
	private const string AesIV  = @"XXXXXXXXXXXXXXXX";
	 /// <summary> 暗号化キー.</summary>
	private const string AesKey = @"XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX";
	/// <summary> キーサイズ(256).</summary>
	private const int   KeySize   = 256;
	/// <summary> ブロックサイズ(128).</summary>
	private const int   BlockSize = 128;

	/// <summary>
	/// 暗号化
	/// </summary>
	public static string Encrypt(string text)
    {
        var aes = GetAesManagerd();
        var encrypt = aes.CreateEncryptor();

        byte[] encryptedText = Encoding.UTF8.GetBytes(text);
        // TransformFinalBlock handles the whole input in one call, and PKCS7 always adds padding
        // up to the next multiple of 16 bytes: 5 bytes of text become 16 bytes, and 16 bytes
        // become 32.
        byte[] encryptedBytes = encrypt.TransformFinalBlock(encryptedText, 0, encryptedText.Length);

        return Convert.ToBase64String(encryptedBytes);

    }

	/// <summary>
	/// 復号.
	/// </summary>
	/// <param name="text">テキスト.</param>
	/// <returns>復号された暗号文字列</returns>
	public static string Decrypt(string text)
    {
        var aes = GetAesManagerd();
        var decrypt = aes.CreateDecryptor();

        // Input that is not valid Base64 throws here, before any decryption is attempted.
        byte[] encryptedBytes = Convert.FromBase64String(text);
        byte[] originalBytes = decrypt.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length);

		return Encoding.UTF8.GetString(originalBytes);

	}

	/// <summary>
	/// AesManagedの取得
	/// </summary>
	/// <returns></returns>
	private static AesManaged GetAesManagerd()
    {
        var aes = new AesManaged();

        // Key and block size are set before Key and IV are assigned. The UTF-8 bytes of the key
        // must total 32 and those of the IV 16 to match these sizes.
        aes.KeySize = KeySize;
        aes.BlockSize = BlockSize;
        aes.Mode = CipherMode.CBC;
        aes.IV = System.Text.Encoding.UTF8.GetBytes(AesIV);
        aes.Key = System.Text.Encoding.UTF8.GetBytes(AesKey);
        aes.Padding = PaddingMode.PKCS7;

        return aes;
    }
}
