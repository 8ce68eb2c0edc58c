using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;

namespace HostClientWindows.Tools
{
    /// <summary>
    /// Request parameters as a URL-encoded query or form, and a JSON answer read into them.
    /// </summary>
    internal static class DictionaryExtensions
    {
        public static string Encode(this Dictionary<string, string> parametros)
        {
            return string.Join("&", parametros.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));
        }

        public static void DecodeFromJson(this Dictionary<string, string> parametros, string json)
        {
            foreach (JProperty propiedad in JObject.Parse(json).Properties())
            {
                parametros[propiedad.Name] = propiedad.Value.ToString();
            }
        }
    }
}
