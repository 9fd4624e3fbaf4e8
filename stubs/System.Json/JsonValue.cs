// Stand-in for Mono's System.Json (not served by NuGet): only the JsonValue members that the core
// calls, with the parsing handed on to Newtonsoft.Json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Json
{
    public class JsonValue
    {
        private readonly JToken token;

        private JsonValue(JToken token)
        {
            this.token = token;
        }

        public static JsonValue Parse(string jsonString)
        {
            return new JsonValue(JToken.Parse(jsonString));
        }

        public JsonValue this[string key]
        {
            get
            {
                var value = token[key];
                if (value == null)
                    throw new Collections.Generic.KeyNotFoundException(key);
                return new JsonValue(value);
            }
        }

        public override string ToString()
        {
            return token.ToString(Formatting.None);
        }
    }
}
