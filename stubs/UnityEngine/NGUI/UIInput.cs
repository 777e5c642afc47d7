// Stands in for NGUI's UIInput (with this project's disChinese, maxCharsIsByte and ClearText): an edit box whose text shows in its label.
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public delegate void OnSubmit(string inputString);

    public UILabel label;
    public int maxChars;
    public bool isPassword;
    public Color activeColor = Color.white;
    public OnSubmit onSubmit;
    /// <summary>Only ASCII characters are accepted.</summary>
    public bool disChinese;
    /// <summary>maxChars counts bytes (a non-ASCII character counts 2).</summary>
    public bool maxCharsIsByte;

    string mText = "";

    /// <summary>The typed text; setting it applies the character filters and shows it in the label.</summary>
    public string text
    {
        get { return mText; }
        set
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (char c in value ?? "")
            {
                if (disChinese && c >= 128) continue;
                int n = maxCharsIsByte && c >= 128 ? 2 : 1;
                if (maxChars > 0 && count + n > maxChars) break;
                count += n;
                sb.Append(c);
            }
            mText = sb.ToString();
            if (label != null)
            {
                label.password = isPassword;
                label.text = mText;
            }
        }
    }

    public void ClearText()
    {
        text = "";
    }
}
