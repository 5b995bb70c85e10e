// Stand-in for Gson (com.google.gson, com.google.gson.reflect) on System.Text.Json: only the members the connector calls.
// TypeToken is raw here, so the list element type cannot come from generics: a token subclass may pass it to the
// protected TypeToken(System.Type elementType) constructor (typeof(java.lang.Long), typeof(string), ...); with the
// parameterless constructor the elements map naturally (integral number -> java.lang.Long, other number ->
// java.lang.Double, string -> System.String, boolean -> java.lang.Boolean, object -> java.util.HashMap, array ->
// java.util.ArrayList). fromJson always returns a java.util.ArrayList for a token (null for an empty body or "null").
using System.Globalization;
using System.Text.Json;

namespace com.google.gson
{
    public class JsonParseException : java.lang.RuntimeException
    {
        public JsonParseException(string message) : base(message) { }
    }

    public class JsonSyntaxException : JsonParseException
    {
        public JsonSyntaxException(string message) : base(message) { }
    }

    public class Gson
    {
        static readonly JsonDocumentOptions Lenient = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        public Gson() { }

        public virtual object fromJson(string json, java.lang.reflect.Type typeOfT)
        {
            if (json == null || json.Trim().Length == 0) return null;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, Lenient); }
            catch (JsonException e) { throw new JsonSyntaxException("com.google.gson.stream.MalformedJsonException: " + e.Message); }
            using (doc)
            {
                JsonElement root = doc.RootElement;
                if (!(typeOfT is reflect.TypeToken.ListType lt)) return Natural(root);
                if (root.ValueKind == JsonValueKind.Null) return null;
                if (root.ValueKind != JsonValueKind.Array)
                    throw new JsonSyntaxException("java.lang.IllegalStateException: Expected BEGIN_ARRAY but was " + Kind(root));
                var list = new java.util.ArrayList();
                foreach (JsonElement x in root.EnumerateArray()) list.add(lt.element == null ? Natural(x) : Typed(x, lt.element));
                return list;
            }
        }

        static string Kind(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => "BEGIN_OBJECT", JsonValueKind.Array => "BEGIN_ARRAY", JsonValueKind.String => "STRING",
            JsonValueKind.Number => "NUMBER", JsonValueKind.True or JsonValueKind.False => "BOOLEAN", _ => "NULL"
        };

        static object Natural(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var m = new java.util.HashMap();
                    foreach (JsonProperty p in e.EnumerateObject()) m.put(p.Name, Natural(p.Value));
                    return m;
                case JsonValueKind.Array:
                    var a = new java.util.ArrayList();
                    foreach (JsonElement x in e.EnumerateArray()) a.add(Natural(x));
                    return a;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return java.lang.Boolean.TRUE;
                case JsonValueKind.False: return java.lang.Boolean.FALSE;
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out long l) && e.GetRawText().IndexOfAny(new[] { '.', 'e', 'E' }) < 0) return java.lang.Long.valueOf(l);
                    return java.lang.Double.valueOf(double.Parse(e.GetRawText(), CultureInfo.InvariantCulture));
                default: return null;
            }
        }

        // Gson's adapters for the boxed element types: numbers may also come as numeric strings, strings accept any scalar.
        static object Typed(JsonElement e, System.Type t)
        {
            if (e.ValueKind == JsonValueKind.Null) return null;
            bool scalar = e.ValueKind == JsonValueKind.Number || e.ValueKind == JsonValueKind.String;
            string text = e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(string))
            {
                if (e.ValueKind == JsonValueKind.Object || e.ValueKind == JsonValueKind.Array)
                    throw new JsonSyntaxException("java.lang.IllegalStateException: Expected STRING but was " + Kind(e));
                return text;
            }
            if (t == typeof(java.lang.Boolean))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) return java.lang.Boolean.valueOf(e.ValueKind == JsonValueKind.True);
                if (e.ValueKind == JsonValueKind.String) return java.lang.Boolean.valueOf(string.Equals(text, "true", System.StringComparison.OrdinalIgnoreCase));
                throw new JsonSyntaxException("java.lang.IllegalStateException: Expected a boolean but was " + Kind(e));
            }
            if (t == typeof(java.lang.Long) || t == typeof(java.lang.Integer) || t == typeof(java.lang.Double))
            {
                if (!scalar) throw new JsonSyntaxException("java.lang.IllegalStateException: Expected a number but was " + Kind(e));
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                    throw new JsonSyntaxException("java.lang.NumberFormatException: For input string: \"" + text + "\"");
                if (t == typeof(java.lang.Double)) return java.lang.Double.valueOf(d);
                bool ok = long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l);
                if (!ok && d == System.Math.Floor(d) && d >= -9.2233720368547758E18 && d < 9.2233720368547758E18) { l = (long)d; ok = true; }
                if (ok)
                {
                    if (t == typeof(java.lang.Long)) return java.lang.Long.valueOf(l);
                    if (l >= int.MinValue && l <= int.MaxValue) return java.lang.Integer.valueOf((int)l);
                }
                throw new JsonSyntaxException("java.lang.NumberFormatException: Expected an " + (t == typeof(java.lang.Long) ? "long" : "int") + " but was " + text);
            }
            return Natural(e);
        }
    }
}

namespace com.google.gson.reflect
{
    public class TypeToken
    {
        readonly System.Type elementType;

        protected TypeToken() { }

        // elementType: the boxed Java type of the list elements (typeof(java.lang.Long), typeof(string), ...).
        protected TypeToken(System.Type elementType) { this.elementType = elementType; }

        public java.lang.reflect.Type getType() => new ListType(elementType);

        internal sealed class ListType : java.lang.reflect.Type
        {
            internal readonly System.Type element;
            internal ListType(System.Type element) { this.element = element; }
        }
    }
}
