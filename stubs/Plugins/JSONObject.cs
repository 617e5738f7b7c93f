// Stand-in for the JSONObject library (the third-party JSON class the leaderboard code uses):
// a small replacement that hands parsing and printing to System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public float n;
    public string str;
    public bool b;
    // An object's values (with their names in keys) or an array's items, in insertion order.
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();

    public JSONObject(Type t)
    {
        type = t;
    }

    public JSONObject(string json)
    {
        using (JsonDocument document = JsonDocument.Parse(json))
        {
            Read(document.RootElement);
        }
    }

    private JSONObject(JsonElement element)
    {
        Read(element);
    }

    private void Read(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    keys.Add(property.Name);
                    list.Add(new JSONObject(property.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (JsonElement item in element.EnumerateArray())
                    list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = element.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = (float)element.GetDouble();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = element.GetBoolean();
                break;
        }
    }

    public int Count
    {
        get { return list.Count; }
    }

    // The value of the field, or null when there is none.
    public JSONObject this[string key]
    {
        get
        {
            int index = keys.IndexOf(key);
            return index >= 0 ? list[index] : null;
        }
    }

    public bool HasField(string key)
    {
        return keys.Contains(key);
    }

    public void AddField(string name, string value)
    {
        JSONObject field = new JSONObject(Type.STRING);
        field.str = value;
        AddField(name, field);
    }

    public void AddField(string name, int value)
    {
        JSONObject field = new JSONObject(Type.NUMBER);
        field.n = value;
        AddField(name, field);
    }

    /// <summary>
    /// Unlike the library's AddField, which turns the object into an OBJECT, this leaves type
    /// unchanged, so fields added to an object made with Type.NULL or Type.STRING are left out when
    /// it is printed.
    /// </summary>
    public void AddField(string name, JSONObject value)
    {
        keys.Add(name);
        list.Add(value);
    }

    public string Print(bool pretty)
    {
        MemoryStream stream = new MemoryStream();
        JsonWriterOptions options = new JsonWriterOptions { Indented = pretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
        {
            Write(writer);
        }
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    private void Write(Utf8JsonWriter writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                writer.WriteStartObject();
                for (int i = 0; i < list.Count; i++)
                {
                    writer.WritePropertyName(keys[i]);
                    list[i].Write(writer);
                }
                writer.WriteEndObject();
                break;
            case Type.ARRAY:
                writer.WriteStartArray();
                foreach (JSONObject item in list)
                    item.Write(writer);
                writer.WriteEndArray();
                break;
            case Type.STRING:
                writer.WriteStringValue(str);
                break;
            case Type.NUMBER:
                writer.WriteNumberValue(n);
                break;
            case Type.BOOL:
                writer.WriteBooleanValue(b);
                break;
            default:
                writer.WriteNullValue();
                break;
        }
    }

    public override string ToString()
    {
        return Print(false);
    }

    // False for a missing field (null).
    public static implicit operator bool(JSONObject o)
    {
        return (object)o != null;
    }
}
