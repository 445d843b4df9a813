/*
 * Encrypts a string with AES, using a key made from the UTF-8 bytes of a passphrase, and turns the
 * result into URL-friendly text; it also reverses that. The random IV is written in front of the
 * ciphertext, the whole is Base64-encoded, and '+', '/', '=' are swapped for '~', '_', '-'.
 * Decryption undoes the swap, reads the IV back off the front and decrypts the rest. On any
 * failure, such as bad Base64 or a wrong key, both methods print the error and return null.
 */
using System.Security.Cryptography;
using System.Text;

namespace Yummy.Types;

public class Agricrypt
{
  public static string? GetEncryptedUrl(string message, string keyString)
  {
    try
    {
      using var memStream = new MemoryStream();
      using var aes = Aes.Create();
      var key = Encoding.UTF8.GetBytes(keyString);
      // The passphrase must encode to 16, 24 or 32 bytes; any other length makes this setter
      // throw, which ends in the catch and a null result.
      aes.Key = key;
      var IV = aes.IV;
      memStream.Write(IV, 0, IV.Length);
      Console.WriteLine($"IV length {IV.Length}");
      using (var crStream = new CryptoStream(memStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
      using (var sWriter = new StreamWriter(crStream))
      {
        // WriteLine appends a line terminator, so the text that DecryptUrl returns ends with it.
        sWriter.WriteLine(message);
      }

      var data = Convert.ToBase64String(memStream.ToArray());
      var charsToReplace = new char[]
        { '+', '/', '=' };
      var replacChars = new char[]
        { '~', '_', '-' };
      for (int idx = 0; idx < charsToReplace.Length; idx++)
      {
        data = data.Replace(charsToReplace[idx], replacChars[idx]);
      }

      return data;
    }
    catch (Exception ex)
    {
      Console.WriteLine($"The encryption failed. {ex}");
      return null;
    }
  }



  public static async Task<string?> DecryptUrl(string encodedurl, string keyString)
  {
    var data = encodedurl;
    try
    {
      var charsToReplace = new char[]
        { '+', '/', '=' };
      var replacChars = new char[]
        { '~', '_', '-' };
      for (int idx = 0; idx < charsToReplace.Length; idx++)
      {
        data = data.Replace(replacChars[idx], charsToReplace[idx]);
      }

      var memStreamSource = Convert.FromBase64String(data);
      using (var memStream = new MemoryStream(memStreamSource))
      using (var aes = Aes.Create())
      {
        var IV = new byte[aes.IV.Length];
        int numBytesToRead = aes.IV.Length;
        int numBytesRead = 0;
        while (numBytesToRead > 0)
        {
          int n = memStream.Read(IV, numBytesRead, numBytesToRead);
          if (n == 0) break;

          numBytesRead += n;
          numBytesToRead -= n;
        }
        var key = Encoding.UTF8.GetBytes(keyString);
        using (var cryptoStream = new CryptoStream(memStream, aes.CreateDecryptor(key, IV), CryptoStreamMode.Read))
        using (var decryptReader = new StreamReader(cryptoStream))
        {
          return await decryptReader.ReadToEndAsync();
        }
      }
    }
    catch (Exception ex)
    {
      Console.WriteLine($"The decryption failed. {ex}");
    }

    return null;
  }
}
