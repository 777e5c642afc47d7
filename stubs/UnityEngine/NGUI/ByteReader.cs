// Stands in for NGUI's ByteReader: reads bytes as UTF-8 text, line by line.
using System.Text;

public class ByteReader
{
    readonly string mText;
    int mPos;

    public ByteReader(byte[] bytes)
    {
        mText = bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        if (mText.Length > 0 && mText[0] == '\uFEFF') mPos = 1;
    }

    public bool canRead { get { return mPos < mText.Length; } }

    /// <summary>The next line without its line end, or null at the end.</summary>
    public string ReadLine()
    {
        if (!canRead) return null;
        int end = mText.IndexOf('\n', mPos);
        if (end < 0) end = mText.Length;
        string line = mText.Substring(mPos, end - mPos).TrimEnd('\r');
        mPos = end + 1;
        return line;
    }
}
