/*
 * Shapes the JSON request messages: an operation name plus one flat parameter bag whose properties
 * are all optional, so fields an operation does not use simply stay null. JsonProperty fixes the
 * wire names, for example {"operacion":"x","parametros":{"ejercicio":"y"}} fills Operacion and
 * Parametros.ejercicio. Host reads these parameters to build query dictionaries and to overlay
 * contributor data.
 */
using Newtonsoft.Json;

namespace HostClientWindows.Modelo
{
    internal sealed class Accion
    {
        [JsonProperty("operacion")]
        public string Operacion { get; set; }
        [JsonProperty("parametros")]
        public Parametros Parametros { get; set; }
    }

    internal sealed class Parametros
    {
        [JsonProperty("idForma")]
        public string idForma { get; set; }
        [JsonProperty("regimen")]
        public string regimen { get; set; }
        [JsonProperty("ejercicio")]
        public string ejercicio { get; set; }
        [JsonProperty("periodo")]
        public string periodo { get; set; }
        [JsonProperty("periodotexto")]
        public string periodotexto { get; set; }
        [JsonProperty("tipodeclaracion")]
        public string tipodeclaracion { get; set; }
        [JsonProperty("tipocomplementaria")]
        public string tipocomplementaria { get; set; }
        [JsonProperty("respuesta")]
        public string respuesta { get; set; }
        [JsonProperty("rfc")]
        public string rfc { get; set; }
        /// <summary>
        /// The wire name is camel case "subRegimenes", unlike the all-lowercase names around it, so
        /// JSON must match that spelling.
        /// </summary>
        [JsonProperty("subRegimenes")]
        public string subRegimenes { get; set; }
        [JsonProperty("areageografica")]
        public string areageografica { get; set; }
        [JsonProperty("tipodeclaraciontexto")]
        public string tipodeclaraciontexto { get; set; }
        [JsonProperty("tipocomplementariatexto")]
        public string tipocomplementariatexto { get; set; }
        [JsonProperty("regimentexto")]
        public string regimentexto { get; set; }
        /// <summary>
        /// Nullable so an absent value stays null; Host.ObtenerPlantillaPdf then sends an empty
        /// tipoDocumento instead of 0.
        /// </summary>
        [JsonProperty("tipodocumento")]
        public int? tipodocumento { get; set; }
        [JsonProperty("monto")]
        public string monto { get; set; }
        [JsonProperty("contrasenia")]
        public string contrasenia { get; set; }
        [JsonProperty("origen")]
        public string origen { get; set; }
    }
}
