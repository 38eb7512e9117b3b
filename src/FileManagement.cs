using System.IO;
using System.Linq;

public static class FileManagement
{
    /// <summary>
    /// Names (not paths) of the entries directly in path: its files, its folders, or both.
    /// </summary>
    public static string[] ListFiles(string path, bool files, bool directories)
    {
        var entries = Enumerable.Empty<string>();
        if (files) entries = entries.Concat(Directory.GetFiles(path));
        if (directories) entries = entries.Concat(Directory.GetDirectories(path));
        return entries.Select(Path.GetFileName).OrderBy(n => n).ToArray();
    }

    /// <summary>
    /// Finalized sessions are enciphered with a repeating-key XOR; the same call enciphers.
    /// </summary>
    public static byte[] Decrypt(byte[] data, byte[] key)
    {
        var result = new byte[data.Length];
        for (var i = 0; i < data.Length; i++)
        {
            result[i] = (byte)(data[i] ^ key[i % key.Length]);
        }
        return result;
    }
}
