/*
 * Mediates between the client and the remote declaration services: catalogs, templates, preload
 * data, submission and worksheet PDFs, each sent as a parameter dictionary through a freshly
 * created and disposed CanalServicios. It also keeps per-session state: the current declaration as
 * base64-encoded XML, the contributor data, the configuration and a catalog cache filled
 * piecemeal. The declaration must be stored through DECLARACION before LlenarDatosPresentacion or
 * EnviarDeclaracion run, since both read that field. Signing and presentation fields are written
 * into the declaration XML by locating propiedad elements through their claveinformativa
 * attribute.
 */
using FirmaDigital.Seguridad;
using HostClientWindows.Constantes;
using HostClientWindows.Modelo;
using HostClientWindows.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;

namespace HostClientWindows.Services
{
    internal sealed class Host
    {
        private string textResponse = string.Empty;
        private string tokenACS = string.Empty;
        /// <summary>
        /// Base64 text of the declaration XML; LlenarDatosPresentacion decodes, edits and
        /// re-encodes it in place, and EnviarDeclaracion sends it unchanged as "contenido".
        /// </summary>
        private string declaracion = string.Empty;
        private Configuracion configuracion;
        private DatosContribuyente datosContribuyente;
        /// <summary>
        /// One shared cache: each catalog method sets only its own properties, so results from
        /// separate calls accumulate on the same instance and are returned by reference.
        /// </summary>
        private Catalogos oCatalogos;

        #region PropiedadesClase

        internal Configuracion Configuracion
        {
            get
            {
                return configuracion;
            }
            set
            {
                if (configuracion != value)
                    configuracion = value;
            }
        }

        internal DatosContribuyente DatosContribuyente
        {
            get
            {
                return datosContribuyente;
            }
            set
            {
                if (datosContribuyente != value)
                    datosContribuyente = value;
            }
        }

        internal string DECLARACION
        {
            get
            {
                return declaracion;
            }
            set
            {
                if (declaracion != value)
                    declaracion = value;
            }

        }

        #endregion

        #region ComunicacionNovell

        /// <summary>
        /// Requests the six configuration catalogs one after another with a single access token;
        /// the sub-regime and area catalogs are left untouched here and come from the two methods
        /// below.
        /// </summary>
        internal Catalogos ObtenerCatalogosConfiguracion()
        {
            if (oCatalogos == null)
                oCatalogos = new Catalogos();

            string tokenAcceso = CanalServicios.ObtenerTokenAcceso();
            oCatalogos.CatalogoEjercicios = ObtenerCatalogo(tokenAcceso, "Ejercicios");
            oCatalogos.CatalogoPeriodicidad = ObtenerCatalogo(tokenAcceso, "Periodicidades");
            oCatalogos.CatalogoPeriodo = ObtenerCatalogo(tokenAcceso, "Periodos");
            oCatalogos.CatalogoTiposDeclaracion = ObtenerCatalogo(tokenAcceso, "TiposDeclaracion");
            oCatalogos.CatalogoTiposComplementaria = ObtenerCatalogo(tokenAcceso, "TiposComplementaria");
            oCatalogos.CatalogoRegimenes = ObtenerCatalogo(tokenAcceso, "Regimenes");


            return oCatalogos;
        }

        internal Catalogos ObtenerCatalogoSubregimen()
        {
            if (oCatalogos == null)
                oCatalogos = new Catalogos();
            string tokenAcceso = CanalServicios.ObtenerTokenAcceso();
            oCatalogos.CatalogoSubRegimenes = ObtenerCatalogo(tokenAcceso, "SubRegimenes");
            return oCatalogos;
        }

        internal Catalogos ObtenerCatalogoArea()
        {
            if (oCatalogos == null)
                oCatalogos = new Catalogos();
            string tokenAcceso = CanalServicios.ObtenerTokenAcceso();
            oCatalogos.CatalogoAreasGeograficas = ObtenerCatalogo(tokenAcceso, "AreasGeograficas");
            return oCatalogos;
        }


        /// <summary>
        /// Builds the URL by appending the catalog name and a slash to the SERVICIO_CATALOGOS
        /// setting, e.g. ".../catalogos/" plus "Periodos" gives ".../catalogos/Periodos/", and
        /// sends an empty parameter dictionary.
        /// </summary>
        private string ObtenerCatalogo(string token, string catalogo)
        {
            Dictionary<string, string> parametros = new Dictionary<string, string>();

            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                return oCanalServicios.GetProtectedResource(token, ConfigurationManager.AppSettings["SERVICIO_CATALOGOS"] + catalogo + "/", parametros, true, false, TipoConsulta.Consulta, false, "text/plain");
            }
        }

        /// <summary>
        /// Fetches the form template; periodicidad comes from the application setting, not the
        /// request, and a null or empty subRegimenes is sent as an empty string.
        /// </summary>
        internal string ObtenerPlantilla(Parametros parameters)
        {
            Dictionary<string, string> parametros = new Dictionary<string, string>();
            parametros["ejercicio"] = parameters.ejercicio;
            parametros["periodo"] = parameters.periodo;
            parametros["periodicidad"] = ConfigurationManager.AppSettings["Periodicidad"];
            parametros["regimen"] = parameters.regimen;
            parametros["subRegimen"] = string.IsNullOrEmpty(parameters.subRegimenes) ? string.Empty : parameters.subRegimenes;
            string tokenAcceso = CanalServicios.ObtenerTokenAcceso();
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                return oCanalServicios.GetProtectedResource(tokenAcceso, ConfigurationManager.AppSettings["SERVICIO_PLANTILLA"], parametros, true, true, TipoConsulta.Consulta, false, "text/plain");
            }
        }

        /// <summary>
        /// Same query as ObtenerPlantilla plus tipoDocumento, for example 3 becomes "3" and a null
        /// value becomes empty.
        /// </summary>
        internal string ObtenerPlantillaPdf(Parametros parameters)
        {
            Dictionary<string, string> parametros = new Dictionary<string, string>();
            parametros["ejercicio"] = parameters.ejercicio;
            parametros["periodo"] = parameters.periodo;
            parametros["periodicidad"] = ConfigurationManager.AppSettings["Periodicidad"];
            parametros["regimen"] = parameters.regimen;
            parametros["tipoDocumento"] = parameters.tipodocumento.HasValue ? parameters.tipodocumento.ToString() : string.Empty;
            parametros["subRegimen"] = string.IsNullOrEmpty(parameters.subRegimenes) ? string.Empty : parameters.subRegimenes;
            string tokenAcceso = CanalServicios.ObtenerTokenAcceso();
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                return oCanalServicios.GetProtectedResource(tokenAcceso, ConfigurationManager.AppSettings["SERVICIO_PLANTILLA_PDF"], parametros, true, true, TipoConsulta.Consulta, false, "text/plain");
            }
        }

        /// <summary>
        /// The URL_FORMATOBASE_PDF setting is a format string taking the storage name and the
        /// document type, for example type 2 fills the second placeholder with "2".
        /// </summary>
        internal string ObtenerFormatoBase(int tipoDocumento)
        {
            string recurso;
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                recurso = oCanalServicios.ObtenerRecursoLibre(string.Format(ConfigurationManager.AppSettings["URL_FORMATOBASE_PDF"],
                        ConfigurationManager.AppSettings["NOMBRE_STORAGE"],
                        tipoDocumento), new Dictionary<string, string>(), "application/xml");
            }
            // Drops anything before the first '<' so only the XML remains; a reply without '<'
            // makes IndexOf return -1 and Substring throw ArgumentOutOfRangeException.
            return recurso.Substring(recurso.IndexOf('<'));
        }

        /// <summary>
        /// Uses the caller's token instead of fetching one, and records ejercicio and regimen into
        /// configuracion as a side effect; null values leave the earlier settings in place.
        /// </summary>
        internal string ObtenerDatosPrecarga(Parametros parameters, string tokenNovell)
        {
            Dictionary<string, string> parametros = new Dictionary<string, string>();
            parametros["ejercicio"] = parameters.ejercicio;
            parametros["periodo"] = parameters.periodo;
            parametros["periodicidad"] = ConfigurationManager.AppSettings["Periodicidad"];
            parametros["regimen"] = parameters.regimen;
            parametros["tipoDeclaracion"] = parameters.tipodeclaracion;
            // The client can send the literal text "undefined" for a non-complementary
            // declaration, which is mapped to "0" as in LlenarDatosContribuyente.
            parametros["tipoComplementaria"] = parameters.tipocomplementaria == "undefined" ? "0" : parameters.tipocomplementaria;
            parametros["areaGeografica"] = string.IsNullOrEmpty(parameters.areageografica) ? string.Empty : parameters.areageografica;
            parametros["subRegimenes"] = string.IsNullOrEmpty(parameters.subRegimenes) ? string.Empty : parameters.subRegimenes;
            if (configuracion == null)
                configuracion = new Configuracion();
            if (parameters.ejercicio != null)
                configuracion.Ejercicio = parameters.ejercicio;
            if (parameters.regimen != null)
                configuracion.Regimen = parameters.regimen;
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                return oCanalServicios.GetProtectedResource(tokenNovell, ConfigurationManager.AppSettings["SERVICIO_PRECARGA"], parametros, true, false, TipoConsulta.Precarga, false, "text/plain");
            }
        }

        /// <summary>
        /// Expects a base64 string, possibly wrapped in quotes, holding XML with Codigo and Mensaje
        /// elements. Code "1" keeps Mensaje as plain text, and any other code base64-decodes it. On
        /// any parse or decode failure it returns code "0" with a message built from origen, e.g.
        /// "PLANTILLA_PDF" becomes "plantilla pdf", and logs the exception.
        /// </summary>
        internal MensajeUsuario LlenarMensajeUsuario(string respuestaServicio, string origen = "")
        {
            MensajeUsuario mensaje = new MensajeUsuario();

            try
            {
                // Trim('"') removes the quotes a JSON string reply arrives with before decoding.
                XDocument xDocument = XDocument.Parse(Base64Converter.DecodeBase64(respuestaServicio.Trim('"')));

                mensaje.Codigo = xDocument.Root.Element("Codigo").Value;
                if (!mensaje.Codigo.Equals("1"))
                    mensaje.Mensaje = Base64Converter.DecodeBase64(xDocument.Root.Element("Mensaje").Value);
                else
                    mensaje.Mensaje = xDocument.Root.Element("Mensaje").Value;
            }
            catch (Exception ex)
            {
                mensaje.Codigo = "0";
                mensaje.Mensaje = $"Hubo un error al obtener los datos del servicio de {origen.ToLowerInvariant().Replace("_", " ")}";
                Logger.RegistrarError(ex, mensaje.Mensaje);
            }
            return mensaje;
        }

        /// <summary>
        /// Sends whatever declaracion currently holds, so DECLARACION and, if needed,
        /// LlenarDatosPresentacion must run first.
        /// </summary>
        internal string EnviarDeclaracion(string tokenNovell)
        {
            Dictionary<string, string> parametros = new Dictionary<string, string>();
            parametros["contenido"] = declaracion;
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                return oCanalServicios.GetProtectedResource(tokenNovell, ConfigurationManager.AppSettings["SERVICIO_RECEPCION"], parametros, false, false, TipoConsulta.EnvioDeclaracion, false, "text/plain");
            }
        }

        /// <summary>
        /// Writes the fill method (34), presentation method (37) and presentation key (50) from
        /// settings, then re-encodes; if an element is missing, ObtenerElemento returns null and
        /// SetValue throws NullReferenceException.
        /// </summary>
        internal void LlenarDatosPresentacion()
        {
            XDocument xmlDeclaracion = XDocument.Parse(Base64Converter.DecodeBase64(declaracion));
            LlenarElemento("34", ConfigurationManager.AppSettings["MEDIO_LLENADO_DECLARACION"], xmlDeclaracion);
            LlenarElemento("37", ConfigurationManager.AppSettings["MEDIO_PRESENTACION_DECLARACION"], xmlDeclaracion);
            LlenarElemento("50", ConfigurationManager.AppSettings["CLAVE_MEDIO_PRESENTACION"], xmlDeclaracion);

            declaracion = Base64Converter.EncodeBase64(xmlDeclaracion.ToString());
        }

        /// <summary>
        /// Loads identity only on first use, while nombre and rfc are both null. Without a token it
        /// takes the local preload, marks forma "tmp" and defaults tipodisco to "temporal". With a
        /// token it reads the SAML attributes and marks forma "new". After that it overlays the
        /// request parameters and origin and returns the object as JSON.
        /// </summary>
        internal string LlenarDatosContribuyente(string tokenNovell, Parametros parameters, OrigenDeclaracion origen, string tipoDisco = "")
        {
            if (datosContribuyente == null) datosContribuyente = new DatosContribuyente();

            if (datosContribuyente.nombre == null && datosContribuyente.rfc == null)
            {
                if (string.IsNullOrEmpty(tokenNovell))
                {
                    using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                    {
                        // Replaces the whole instance with the repository's result, so any fields
                        // set earlier on the old object are lost.
                        datosContribuyente = repositorioLocal.ObtenerPreCargaLocal(parameters);
                        datosContribuyente.forma = "tmp";
                        if (string.IsNullOrEmpty(tipoDisco))
                            datosContribuyente.tipodisco = "temporal";
                    }
                }
                else
                {
                    LlenarDatosContribuyenteToken(datosContribuyente, tokenNovell);
                    datosContribuyente.forma = "new";
                }
            }
            if (parameters != null)
            {
                // Copies the RFC back into the caller's parameters, so later calls that reuse this
                // object send the loaded RFC.
                parameters.rfc = datosContribuyente.rfc;
                datosContribuyente.ejercicio = parameters.ejercicio;
                datosContribuyente.tipodeclaracion = parameters.tipodeclaracion;
                // "undefined" becomes "0", which marks a normal declaration in the check below.
                datosContribuyente.tipocomplementaria = parameters.tipocomplementaria == "undefined" ? "0" : parameters.tipocomplementaria;
                datosContribuyente.subregimensugerido = string.Empty;
                datosContribuyente.subregimenes = parameters.subRegimenes;
                datosContribuyente.areaGeografica = parameters.areageografica;
                datosContribuyente.regimen = parameters.regimen;
                datosContribuyente.periodo = parameters.periodo;
                // The text fields keep their previous value when the request leaves them empty.
                datosContribuyente.periodotexto = string.IsNullOrEmpty(parameters.periodotexto) ? datosContribuyente.periodotexto : parameters.periodotexto;
                datosContribuyente.tipodeclaraciontexto = string.IsNullOrEmpty(parameters.tipodeclaraciontexto) ? datosContribuyente.tipodeclaraciontexto : parameters.tipodeclaraciontexto;
                // Complementary text is updated only when the type is not "0"; a null
                // tipocomplementaria reaches Equals as null and throws NullReferenceException.
                if (!datosContribuyente.tipocomplementaria.Equals("0"))
                    datosContribuyente.tipocomplementariatexto = string.IsNullOrEmpty(parameters.tipocomplementariatexto) ? datosContribuyente.tipocomplementariatexto : parameters.tipocomplementariatexto;
                datosContribuyente.regimentexto = parameters.regimentexto;
            }

            // vacio leaves the previous origen in place.
            if (origen != OrigenDeclaracion.vacio)
                datosContribuyente.origen = origen.ToString();
            // A non-empty tipoDisco overrides both a stored value and the "temporal" default set
            // above.
            if (!string.IsNullOrEmpty(tipoDisco))
                datosContribuyente.tipodisco = tipoDisco;

            return JsonConvert.SerializeObject(datosContribuyente);
        }

        /// <summary>
        /// Parses the token into a throwaway instance so the stored contributor data is not
        /// touched, then compares RFCs exactly and case-sensitively; a null rfc argument throws.
        /// </summary>
        internal bool ValidarDatosContribuyenteToken(string rfc, string token)
        {
            DatosContribuyente datosContribuyenteValidar = new DatosContribuyente();
            LlenarDatosContribuyenteToken(datosContribuyenteValidar, token);
            return rfc.Equals(datosContribuyenteValidar.rfc);
        }

        /// <summary>
        /// Reads the SAML 1.0 attributes under the root's first child's first child. The RFC is
        /// ContUid when present, otherwise IdUsuario. nombre takes the last ContUid or
        /// NombreUsuario value in document order.
        /// </summary>
        private void LlenarDatosContribuyenteToken(DatosContribuyente datosContribuyente, string token)
        {
            // Encoding then decoding with HtmlUtility gives back the token text, which is then
            // parsed as XML.
            XDocument xmlToken = XDocument.Parse(HttpUtility.HtmlDecode(HttpUtility.HtmlEncode(token)));
            XNamespace elementNamespace = "urn:oasis:names:tc:SAML:1.0:assertion";
            // The casts assume the first child nodes are elements; a text or comment node there
            // throws InvalidCastException.
            IEnumerable<XElement> elementos = ((XElement)((XElement)xmlToken.Root.FirstNode).FirstNode).Element(elementNamespace + "AttributeStatement").Elements(elementNamespace + "Attribute");
            string contUidRFC = string.Empty;
            string idUsuarioContadorRFC = string.Empty;
            foreach (XElement item in elementos)
            {
                if (item.Attribute("AttributeName").Value.Equals("ContUid"))
                    contUidRFC = ((XElement)item.FirstNode).Value;
                if (item.Attribute("AttributeName").Value.Equals("IdUsuario"))
                    idUsuarioContadorRFC = ((XElement)item.FirstNode).Value;
                if ((item.Attribute("AttributeName").Value.Equals("ContUid") || item.Attribute("AttributeName").Value.Equals("NombreUsuario")))
                    datosContribuyente.nombre = ((XElement)item.FirstNode).Value;
                if (item.Attribute("AttributeName").Value.Equals("TipoContribuyente"))
                    datosContribuyente.tipopersona = ((XElement)item.FirstNode).Value;
            }
            if (string.IsNullOrEmpty(contUidRFC))
                datosContribuyente.rfc = idUsuarioContadorRFC;
            else
                datosContribuyente.rfc = contUidRFC;
        }

        /// <summary>
        /// Signs the base64 declaration passed in, not the stored field. It downloads the
        /// original-string stylesheet and temporarily reformats dates 28 and 24001. It writes the
        /// signature flag and certificate, has ValidateHelper compute the signature over the
        /// document, and writes it to element 49. It then restores the original dates and returns
        /// the result re-encoded.
        /// </summary>
        internal string FirmarDeclaracion(string clave, byte[] cer, byte[] key, string password, string declaracionBase)
        {
            XDocument xmlDeclaracionEnviar = XDocument.Parse(Base64Converter.DecodeBase64(declaracionBase));

            string cadenaOriginal;
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                cadenaOriginal = oCanalServicios.ObtenerRecursoLibre(string.Format(ConfigurationManager.AppSettings["URL_CADENAORIGINAL"],
                        ConfigurationManager.AppSettings["NOMBRE_STORAGE"]), new Dictionary<string, string>(), "application/xml");
            }
            // Strips any text before the first '<' so the stylesheet can be read as XML, like
            // ObtenerFormatoBase.
            cadenaOriginal = cadenaOriginal.Substring(cadenaOriginal.IndexOf('<'));
            MemoryStream fs = new MemoryStream(Encoding.UTF8.GetBytes(cadenaOriginal));

            string fechaPago, fechaOperacionBancaria;
            string id28 = "28";
            string id24001 = "24001";

            fechaPago = ObtenerValorElemento(xmlDeclaracionEnviar, id28);
            fechaOperacionBancaria = ObtenerValorElemento(xmlDeclaracionEnviar, id24001);
            // The dates are reformatted only for signing; they are put back at the end, so the
            // returned XML keeps its original date text.
            LlenarElemento(id28, Utilerias.FormatoFecha(fechaPago, "dd-MMM.-yy"), xmlDeclaracionEnviar);
            LlenarElemento(id24001, Utilerias.FormatoFecha(fechaOperacionBancaria, "yyyy-MM-dd"), xmlDeclaracionEnviar);
            ValidateHelper cv = new ValidateHelper();
            string cadenaCertificado = System.Convert.ToBase64String(cer);
            cv.CadenaCertificado = cadenaCertificado;

            // Certificate and flag are written with an empty signature before signing, so the
            // signed content includes element 49 empty.
            LlenarElementosFirma(xmlDeclaracionEnviar, bool.TrueString.ToLower(), cadenaCertificado, string.Empty);

            string despuesFirmar;
            string cadenaFirma = cv.GeneraCadenaSegura(clave, key, password, fs, xmlDeclaracionEnviar, out despuesFirmar);

            // Only element 49 changes here, since the flag and certificate match what was written
            // before signing.
            LlenarElementosFirma(xmlDeclaracionEnviar, bool.TrueString.ToLower(), cadenaCertificado, cadenaFirma);

            LlenarElemento(id28, fechaPago, xmlDeclaracionEnviar);
            LlenarElemento(id24001, fechaOperacionBancaria, xmlDeclaracionEnviar);
            return Base64Converter.EncodeBase64(xmlDeclaracionEnviar.ToString());
        }

        /// <summary>
        /// Sets the signed flag (43), base64 certificate (48) and signature (49).
        /// </summary>
        private void LlenarElementosFirma(XDocument xmlDeclaracionEnviar, string indicaFirma, string cadenaCertificado, string cadenaFirma)
        {
            LlenarElemento("43", indicaFirma, xmlDeclaracionEnviar);
            LlenarElemento("48", cadenaCertificado, xmlDeclaracionEnviar);
            LlenarElemento("49", cadenaFirma, xmlDeclaracionEnviar);
        }

        private void LlenarElemento(string claveInformativa, string valor, XDocument xmlDeclaracionEnviar)
        {
            XElement xeElemento = ObtenerElemento(claveInformativa, xmlDeclaracionEnviar);
            xeElemento.SetValue(valor);
        }

        private string ObtenerValorElemento(XDocument xmlDeclaracion, string claveInformativa)
        {
            return ObtenerElemento(claveInformativa, xmlDeclaracion).Value;
        }

        /// <summary>
        /// Looks only at propiedad elements under the root's entidad children and returns the first
        /// whose claveinformativa matches, or null.
        /// </summary>
        private XElement ObtenerElemento(string claveInformativa, XDocument xmlDeclaracion)
        {
            return xmlDeclaracion.Root
                .Elements("entidad")
                    .Elements("propiedad")
                        .Where(props => (string)props.Attribute("claveinformativa") == claveInformativa).FirstOrDefault();
        }

        /// <summary>
        /// Sends the declaration with period data and returns the worksheet reply as text;
        /// ObtenerHojaTrabajoByte sends the same fields and returns raw PDF bytes.
        /// </summary>
        internal string ObtenerHojaTrabajo(Parametros parameters, string declaracion)
        {
            Dictionary<string, string> parametros = new Dictionary<string, string>();
            parametros["contenido"] = declaracion;
            parametros["ejercicio"] = parameters.ejercicio;
            parametros["periodo"] = parameters.periodo;
            parametros["periodicidad"] = ConfigurationManager.AppSettings["Periodicidad"];
            parametros["regimen"] = parameters.regimen;

            string tokenAcceso = CanalServicios.ObtenerTokenAcceso();
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                return oCanalServicios.GetProtectedResource(tokenAcceso, ConfigurationManager.AppSettings["SERVICIO_HOJATRABAJO_PDF"], parametros, false, false, TipoConsulta.RevisionDeclaracion, true, "text/plain");
            }
        }

        internal byte[] ObtenerHojaTrabajoByte(Parametros parameters, string declaracion)
        {
            Dictionary<string, string> parametros = new Dictionary<string, string>();
            parametros["contenido"] = declaracion;
            parametros["ejercicio"] = parameters.ejercicio;
            parametros["periodo"] = parameters.periodo;
            parametros["periodicidad"] = ConfigurationManager.AppSettings["Periodicidad"];
            parametros["regimen"] = parameters.regimen;

            string tokenAcceso = CanalServicios.ObtenerTokenAcceso();
            using (CanalServicios oCanalServicios = new CanalServicios())
            {
                return oCanalServicios.ObtenerRecursoBytes(tokenAcceso, ConfigurationManager.AppSettings["SERVICIO_HOJATRABAJO_PDF_BYTE"], parametros, false, false, TipoConsulta.RevisionDeclaracion, true, "Application/pdf");
            }
        }

        #endregion
    }
}
