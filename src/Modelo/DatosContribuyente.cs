/*
 * Contributor identity and declaration choices that Host fills from a SAML token or a local
 * preload, overlays with request parameters, and serialises to JSON with these exact lowercase
 * property names. Host loads the identity only while both nombre and rfc are null, so the
 * difference between null and empty matters here.
 */
namespace HostClientWindows.Modelo
{
    internal sealed class DatosContribuyente
    {
        public string nombre { get; set; }
        public string rfc { get; set; }
        public string tipopersona { get; set; }
        public string origen { get; set; }
        public string tipodeclaracion { get; set; }
        public string tipocomplementaria { get; set; }
        public string ejercicio { get; set; }
        public string forma { get; set; }
        public string regimen { get; set; }
        public string subregimensugerido { get; set; }
        public string subregimenes { get; set; }
        public string areaGeografica { get; set; }
        public string periodo { get; set; }
        public string periodotexto { get; set; }
        public string tipodeclaraciontexto { get; set; }
        public string tipocomplementariatexto { get; set; }
        public string regimentexto { get; set; }
        public string tipodisco { get; set; }

        /// <summary>
        /// Sets the listed fields to empty strings rather than null, so Host's null check on nombre
        /// and rfc stays false afterwards and it keeps the reset object instead of reloading
        /// identity; periodo is not in the list and keeps its value.
        /// </summary>
        public void ResetearPropiedades()
        {
            nombre = string.Empty;
            rfc = string.Empty;
            tipopersona = string.Empty;
            origen = string.Empty;
            tipodeclaracion = string.Empty;
            tipocomplementaria = string.Empty;
            ejercicio = string.Empty;
            periodotexto = string.Empty;
            forma = string.Empty;
            regimen = string.Empty;
            subregimensugerido = string.Empty;
            subregimenes = string.Empty;
            areaGeografica = string.Empty;
            tipodeclaraciontexto = string.Empty;
            tipocomplementariatexto = string.Empty;
            regimentexto = string.Empty;
            tipodisco = string.Empty;
        }
    }
}
