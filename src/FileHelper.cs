// Whole-file reads and writes under persistentDataPath.
using System;
using System.IO;

public static class FileHelper
{
    /// <summary>
    /// Returns the whole file, or null when it is missing or cannot be read.
    /// </summary>
    public static byte[] ReadFile(string path)
    {
        try
        {
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the whole file, creating its folder first. Returns false when it cannot be written.
    /// </summary>
    public static bool WriteFile(string path, byte[] bytes)
    {
        try
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, bytes);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
