using System;
using System.Text;

/// <summary>
/// Decodes the encoded string literals used by the data access classes.
/// </summary>
internal class StringDecoder
{
    /// <summary>
    /// Decodes a Base64 encoded Unicode string.
    /// </summary>
    internal static string DecodeBase64(string encoded)
    {
        byte[] data = Convert.FromBase64String(encoded);
        return Encoding.Unicode.GetString(data, 0, data.Length);
    }
}
