// Stands in for the JSONObject plug-in: parses JSON text (through Newtonsoft.Json's reader) into a tree whose `list` holds an object's members or an array's elements in order.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

public class JSONObject
{
    /// <summary>An object's member values or an array's elements, in source order (duplicate keys kept); empty for a single value.</summary>
    public List<JSONObject> list = new List<JSONObject>();

    List<string> mKeys;      // member names, for an object
    bool mArray;
    string mValue;           // JSON text of a single value

    public JSONObject(string json)
    {
        using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
        {
            reader.DateParseHandling = DateParseHandling.None;
            reader.FloatParseHandling = FloatParseHandling.Decimal;
            if (!reader.Read()) throw new JsonReaderException("No JSON text.");
            Load(reader);
        }
    }

    JSONObject(JsonReader reader)
    {
        Load(reader);
    }

    // Reads the value at the reader's current token (and everything inside it).
    void Load(JsonReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                mKeys = new List<string>();
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    mKeys.Add((string)reader.Value);
                    reader.Read();
                    list.Add(new JSONObject(reader));
                }
                break;
            case JsonToken.StartArray:
                mArray = true;
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    list.Add(new JSONObject(reader));
                break;
            case JsonToken.String:
                mValue = JsonConvert.ToString((string)reader.Value);
                break;
            case JsonToken.Integer:
            case JsonToken.Float:
                // Decimal parsing keeps the digits as written (never exponent form).
                mValue = string.Format(CultureInfo.InvariantCulture, "{0}", reader.Value);
                break;
            case JsonToken.Boolean:
                mValue = (bool)reader.Value ? "true" : "false";
                break;
            case JsonToken.Null:
                mValue = "null";
                break;
            default:
                throw new JsonReaderException("Unexpected JSON token " + reader.TokenType + ".");
        }
    }

    public JSONObject this[int index] { get { return list[index]; } }

    /// <summary>The JSON text of this value: strings quoted, numbers as written.</summary>
    public string print()
    {
        if (mKeys == null && !mArray) return mValue;
        StringBuilder sb = new StringBuilder(mArray ? "[" : "{");
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0) sb.Append(',');
            if (!mArray) sb.Append(JsonConvert.ToString(mKeys[i])).Append(':');
            sb.Append(list[i].print());
        }
        return sb.Append(mArray ? "]" : "}").ToString();
    }
}
