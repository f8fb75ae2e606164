using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace Intel
{
  /// <summary>
  /// This component supports computing the checksum of a file (commonly used to verify corruption).
  /// </summary>
  public class FileHash
  {
    /// <summary>
    /// MD5 hashing is not supported; always throws. Use CalcSHA1 instead.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <returns>Never returns.</returns>
    public static string CalcMD5(string fileName)
    {
        throw new NotImplementedException("MD5 is not supported yet. Please use SHA1");
    }

    /// <summary>
    /// Finds the sha1 hash of a file
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <returns>The SHA1.</returns>
    public static string CalcSHA1(string fileName)
    {
        string result = "";

        using (FileStream fileToCheck = File.OpenRead(fileName))
        using (SHA1 shaCSP = SHA1.Create())
        {
            StringBuilder hashSb = new StringBuilder();
            byte[] hashResult = shaCSP.ComputeHash(fileToCheck);

            foreach (var singleByte in hashResult)
            {
                hashSb.Append(singleByte.ToString("x2").ToUpper());
            }

            result = hashSb.ToString();
        }
        return result;
    }
  }
}
