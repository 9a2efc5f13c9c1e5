// Small stand-in for the JSONObject JSON tree asset used by the game scripts; parses and prints through System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    enum Kind { Null, Object, Array, Number, String, Bool }
    Kind kind;
    double n;

    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public bool b;
    public float f { get => (float)n; set => n = value; }
    public int Count => list.Count;

    public JSONObject() { }

    public JSONObject(string text)
    {
        // Text that is not valid JSON throws a JsonException here; the JSONObject asset's own
        // parser does not throw on it.
        using (var doc = JsonDocument.Parse(text)) Load(doc.RootElement);
    }

    JSONObject(JsonElement e) { Load(e); }

    void Load(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                kind = Kind.Object;
                foreach (var p in e.EnumerateObject()) SetField(p.Name, new JSONObject(p.Value));
                break;
            case JsonValueKind.Array:
                kind = Kind.Array;
                foreach (var x in e.EnumerateArray()) list.Add(new JSONObject(x));
                break;
            case JsonValueKind.Number: kind = Kind.Number; n = e.GetDouble(); break;
            case JsonValueKind.String: kind = Kind.String; str = e.GetString(); break;
            case JsonValueKind.True:
            case JsonValueKind.False: kind = Kind.Bool; b = e.GetBoolean(); break;
        }
    }

    public JSONObject this[string key] { get => GetField(key); set => SetField(key, value); }
    public JSONObject this[int index] => list[index];

    public void Add(float v) => Add(new JSONObject { kind = Kind.Number, n = v });
    public void Add(bool v) => Add(new JSONObject { kind = Kind.Bool, b = v });
    public void Add(JSONObject o)
    {
        if (kind == Kind.Null) kind = Kind.Array;
        list.Add(o);
    }

    public void SetField(string key, string v) => SetField(key, new JSONObject { kind = Kind.String, str = v });
    public void SetField(string key, float v) => SetField(key, new JSONObject { kind = Kind.Number, n = v });
    public void SetField(string key, int v) => SetField(key, new JSONObject { kind = Kind.Number, n = v });
    public void SetField(string key, bool v) => SetField(key, new JSONObject { kind = Kind.Bool, b = v });
    public void SetField(string key, JSONObject o)
    {
        if (kind == Kind.Null) kind = Kind.Object;
        int i = keys.IndexOf(key);
        if (i >= 0) list[i] = o;
        else { keys.Add(key); list.Add(o); }
    }

    public JSONObject GetField(string key)
    {
        int i = keys.IndexOf(key);
        return i < 0 ? null : list[i];
    }

    public bool HasField(string key) => keys.Contains(key);

    public JSONObject Copy()
    {
        var c = new JSONObject { kind = kind, n = n, str = str, b = b };
        c.keys.AddRange(keys);
        foreach (var x in list) c.list.Add(x is null ? null : x.Copy());
        return c;
    }

    public override string ToString()
    {
        using (var ms = new MemoryStream())
        {
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, this);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }

    static void Write(Utf8JsonWriter w, JSONObject o)
    {
        switch (o is null ? Kind.Null : o.kind)
        {
            case Kind.Object:
                w.WriteStartObject();
                for (int i = 0; i < o.list.Count; i++) { w.WritePropertyName(o.keys[i]); Write(w, o.list[i]); }
                w.WriteEndObject();
                break;
            case Kind.Array:
                w.WriteStartArray();
                foreach (var x in o.list) Write(w, x);
                w.WriteEndArray();
                break;
            case Kind.Number:
                // Infinite and NaN values print as null in this stub; the JSONObject asset writes
                // them as quoted strings.
                if (!double.IsFinite(o.n)) w.WriteNullValue();
                else if ((float)o.n == o.n) w.WriteNumberValue((float)o.n);
                else w.WriteNumberValue(o.n);
                break;
            case Kind.String: w.WriteStringValue(o.str); break;
            case Kind.Bool: w.WriteBooleanValue(o.b); break;
            default: w.WriteNullValue(); break;
        }
    }

    public static implicit operator bool(JSONObject o) => !(o is null);
}
