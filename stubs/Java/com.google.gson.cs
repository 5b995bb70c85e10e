// Stand-in for Gson (com.google.gson, com.google.gson.reflect) on System.Text.Json: only the members the connector calls.
// TypeToken is raw here, so the list element type cannot come from generics: elements map naturally, as json-simple
// reads them (integral number -> java.lang.Long, string -> System.String). fromJson returns null for an empty body.
namespace com.google.gson
{
    public class JsonSyntaxException : java.lang.RuntimeException
    {
        public JsonSyntaxException(string message) : base(message) { }
    }

    public class Gson
    {
        public Gson() { }

        public virtual object fromJson(string json, java.lang.reflect.Type typeOfT)
        {
            if (json.Trim().Length == 0) return null;
            try { return new org.json.simple.parser.JSONParser().parse(json); }
            catch (org.json.simple.parser.ParseException e) { throw new JsonSyntaxException("com.google.gson.stream.MalformedJsonException: " + e.getMessage()); }
        }
    }
}

namespace com.google.gson.reflect
{
    public class TypeToken
    {
        protected TypeToken() { }

        public java.lang.reflect.Type getType() => new ListType();

        sealed class ListType : java.lang.reflect.Type { }
    }
}
