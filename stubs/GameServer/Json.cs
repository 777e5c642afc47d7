// Stand-in for the game server's reply encoding: writes the client's own reply structs as the client's positional JSON, and splits request parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace GameServerStub
{
    /// <summary>Reply JSON with unquoted one-letter keys, members in Type.GetFields() order (what ByteConvert.JsonToStruct reads).</summary>
    public static class Json
    {
        public static string Write(object value)
        {
            StringBuilder sb = new StringBuilder();
            WriteValue(sb, value, value.GetType());
            return sb.ToString();
        }

        static void WriteValue(StringBuilder sb, object v, Type t)
        {
            if (t == typeof(string))
            {
                // The client neither escapes nor keeps quotes; a colon inside a value is harmless only inside quotes, backslashes are dropped.
                string s = (string)v ?? string.Empty;
                sb.Append('"').Append(s.Replace("\"", string.Empty).Replace("\\", string.Empty)).Append('"');
            }
            else if (t.IsPrimitive)
            {
                long n = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                string s = n.ToString(CultureInfo.InvariantCulture);
                // Long numbers are quoted so a float-based JSON reader cannot turn them into exponent form.
                if (s.Length > 7) sb.Append('"').Append(s).Append('"');
                else sb.Append(s);
            }
            else if (t.IsArray)
            {
                Array a = (Array)v;
                Type et = t.GetElementType();
                sb.Append('[');
                if (a != null)
                {
                    for (int i = 0; i < a.Length; i++)
                    {
                        if (i > 0) sb.Append(',');
                        WriteValue(sb, a.GetValue(i), et);
                    }
                }
                sb.Append(']');
            }
            else if (t.IsValueType && !t.IsEnum)
            {
                if (v == null) v = Activator.CreateInstance(t);
                FieldInfo[] fs = t.GetFields();
                sb.Append('{');
                for (int i = 0; i < fs.Length; i++)
                {
                    if (i > 0) sb.Append(',');
                    sb.Append(Key(i)).Append(':');
                    WriteValue(sb, fs[i].GetValue(fs[i].IsStatic ? null : v), fs[i].FieldType);
                }
                sb.Append('}');
            }
            else
            {
                throw new NotSupportedException("reply field type " + t);
            }
        }

        static string Key(int i)
        {
            const string keys = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            return i < keys.Length ? keys[i].ToString() : "k" + i;
        }

        /// <summary>Splits the SQL-like parameter list: commas outside quotes; quoted values lose their quotes and '' becomes '.</summary>
        public static List<string> Params(string text)
        {
            List<string> list = new List<string>();
            StringBuilder cur = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '\'')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '\'') { cur.Append('\''); i++; }
                        else quoted = false;
                    }
                    else cur.Append(c);
                }
                else if (c == '\'') quoted = true;
                else if (c == ',') { list.Add(cur.ToString()); cur.Length = 0; }
                else cur.Append(c);
            }
            list.Add(cur.ToString());
            for (int i = 0; i < list.Count; i++) list[i] = list[i].Trim();
            return list;
        }
    }
}
