// Stand-in for the servers HostClientWindows talks to: the OAuth token service, the catalog,
// template, preload, reception and worksheet services, the storage of the original-string
// transform, the web sign-in with its logout page and the payment page. One HttpListener on
// 127.0.0.1 that computes each answer from the request and its own data in Datos/; it is not the
// real service. Accepted returns are kept while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servicios
{
    public static class Servidor
    {
        private static readonly string datos = Path.Combine(Path.GetDirectoryName(typeof(Servidor).Assembly.Location), "Datos");
        private static readonly XNamespace saml = "urn:oasis:names:tc:SAML:1.0:assertion";
        private static readonly object bloqueo = new object();
        /// <summary>
        /// Tokens are only ever added, so one issued here stays accepted for as long as the process
        /// runs. An OAuth 2.0 server stops accepting a token once the lifetime it reported has
        /// ended.
        /// </summary>
        private static readonly HashSet<string> tokensAcceso = new HashSet<string>();
        private static readonly HashSet<string> sesiones = new HashSet<string>();
        private static readonly List<string[]> aceptadas = new List<string[]>();

        public static void Main(string[] args)
        {
            string prefijo = args.Length > 0 ? args[0] : "http://127.0.0.1:8777/";
            Iniciar(prefijo);
            Console.WriteLine("Servicios en " + prefijo);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Iniciar(string prefijo)
        {
            HttpListener escucha = new HttpListener();
            escucha.Prefixes.Add(prefijo);
            escucha.Start();
            new Thread(() =>
            {
                while (escucha.IsListening)
                {
                    HttpListenerContext contexto;
                    try { contexto = escucha.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Atender(contexto));
                }
            }) { IsBackground = true }.Start();
            return escucha;
        }

        private static void Atender(HttpListenerContext c)
        {
            try
            {
                string ruta = c.Request.Url.AbsolutePath.TrimEnd('/');
                bool post = c.Request.HttpMethod == "POST";
                string cuerpo = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string bearer = (c.Request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty);
                var q = c.Request.QueryString;
                bool acceso;
                lock (bloqueo) acceso = tokensAcceso.Contains(bearer);

                if (ruta == "/acs/oauth2" && post)
                    TokenAcceso(c, HttpUtility.ParseQueryString(cuerpo));
                else if (ruta.StartsWith("/servicios/") && !acceso && !ruta.EndsWith("/precarga") && !ruta.EndsWith("/recepcion"))
                    Responder(c, 401, "text/plain", "Token de acceso no válido");
                else if (ruta.StartsWith("/servicios/catalogos/"))
                    Responder(c, 200, "application/json", Catalogos()[ruta.Split('/').Last()].ToString(Newtonsoft.Json.Formatting.None));
                else if (ruta == "/servicios/plantilla")
                    Responder(c, 200, "application/json", RespuestaPlantilla(q["regimen"]));
                else if (ruta == "/servicios/precarga")
                    Responder(c, 200, "application/json", Precarga(RfcSesion(bearer), q));
                else if (ruta == "/servicios/recepcion" && post)
                    Responder(c, 200, "application/json", Recepcion(RfcSesion(bearer), XDocument.Parse(Texto(cuerpo))));
                else if (ruta == "/servicios/hojatrabajo/pdf" && post)
                    Responder(c, 200, "application/pdf", HojaTrabajo(XDocument.Parse(Texto(cuerpo)), q["regimen"]));
                else if (ruta.StartsWith("/storage/") && ruta.EndsWith("/cadenaoriginal.xslt"))
                    Responder(c, 200, "application/xml", File.ReadAllText(Path.Combine(datos, "cadenaoriginal.xslt")));
                else if (ruta == "/nidp/login")
                    Responder(c, 200, "text/html", post ? InicioSesion(c, HttpUtility.ParseQueryString(cuerpo)) : FormularioSesion(c, string.Empty));
                else if (ruta == "/nidp/logout")
                    Responder(c, 200, "text/html", Pagina("Sesión cerrada", "<p>La sesión se cerró.</p>"));
                else if (ruta == "/pago")
                    Responder(c, 200, "text/html", Pagina("Pago", "<p>Pague el importe de su acuse con la línea de captura en su banco.</p>"));
                else
                    Responder(c, 404, "text/plain", "No encontrado");
            }
            catch (Exception ex)
            {
                Responder(c, 500, "text/plain", ex.Message);
            }
        }

        private static void TokenAcceso(HttpListenerContext c, System.Collections.Specialized.NameValueCollection forma)
        {
            ResourceManager clientes = new ResourceManager("Servicios.Clientes", typeof(Servidor).Assembly);
            // Client credentials are read only from the form body. OAuth 2.0 requires a server to
            // accept them through HTTP Basic authentication as well, and this stub ignores the
            // Authorization header here.
            if (forma["grant_type"] != "client_credentials" || forma["client_id"] != clientes.GetString("UserId") || forma["client_secret"] != clientes.GetString("Secret"))
            {
                Responder(c, 400, "application/json", "{\"error\":\"invalid_client\"}");
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            lock (bloqueo) tokensAcceso.Add(token);
            // expires_in goes out as the JSON string "3600", where OAuth 2.0 sends it as a number
            // of seconds. The scope is echoed as requested, or null when the form has none.
            Responder(c, 200, "application/json", JsonConvert.SerializeObject(new { access_token = token, token_type = "bearer", expires_in = "3600", scope = forma["scope"] }));
        }

        private static string RespuestaPlantilla(string regimen)
        {
            XElement plantilla = Plantilla(regimen);
            return plantilla != null
                ? Respuesta("1", Base64(plantilla.ToString()))
                : Respuesta("2", Base64("No existe una plantilla para el régimen " + regimen));
        }

        private static string Precarga(string rfc, System.Collections.Specialized.NameValueCollection q)
        {
            XElement contribuyente = Contribuyente(rfc);
            if (contribuyente == null)
                return Respuesta("2", Base64("La sesión no es válida o el contribuyente no está registrado"));
            bool complementaria = q["tipoDeclaracion"] == "2";
            JObject catalogos = Catalogos();
            string vigente = string.Empty;
            if (complementaria)
            {
                lock (bloqueo) vigente = aceptadas.LastOrDefault(a => a[0] == rfc && a[1] == q["ejercicio"] && a[2] == q["regimen"])?[3];
                if (vigente == null)
                    return Respuesta("2", Base64("No existe una declaración presentada del ejercicio " + q["ejercicio"] + " para complementar"));
            }
            XElement valores = new XElement("Valores",
                Propiedad("1", q["ejercicio"]), Propiedad("2", q["regimen"]), Propiedad("3", rfc), Propiedad("4", Nombre(contribuyente)),
                contribuyente.Element("Valores").Elements());
            XElement precarga = new XElement("Precarga",
                new XElement("Ejercicio", q["ejercicio"]),
                new XElement("DescripcionRegimen", Descripcion(catalogos, "Regimenes", q["regimen"])),
                new XElement("TipoDeclaracion", Descripcion(catalogos, "TiposDeclaracion", q["tipoDeclaracion"])),
                complementaria ? new XElement("TipoComplementaria", Descripcion(catalogos, "TiposComplementaria", q["tipoComplementaria"])) : null,
                complementaria ? new XElement("DescripcionTipoComplementaria", Descripcion(catalogos, "TiposComplementaria", q["tipoComplementaria"])) : null,
                new XElement("DescripcionPeriodo", Descripcion(catalogos, "Periodos", q["periodo"])),
                new XElement("DatosGenerales",
                    new[] { "Rfc", "TipoPersona", "Nombre", "ApellidoPaterno", "ApellidoMaterno", "RazonSocial", "TipoSociedad" }
                        .Select(n => new XElement(n, (string)contribuyente.Attribute(n) ?? string.Empty))),
                new XElement("DeclaracionVigente", vigente),
                valores);
            return Respuesta("1", Base64(precarga.ToString(SaveOptions.DisableFormatting)));
        }

        private static string Recepcion(string rfc, XDocument declaracion)
        {
            XElement contribuyente = Contribuyente(rfc);
            if (contribuyente == null)
                return Respuesta("2", "La sesión no es válida");
            if (Valor(declaracion, "3") != rfc)
                return Respuesta("2", "El RFC de la declaración no corresponde al usuario autenticado");
            if (Valor(declaracion, "43") == "true" && !FirmaValida(declaracion))
                return Respuesta("2", "La firma electrónica de la declaración no es válida");

            int folio;
            string ejercicio = Valor(declaracion, "1"), regimen = Valor(declaracion, "2");
            lock (bloqueo)
            {
                aceptadas.Add(new[] { rfc, ejercicio, regimen, Base64(declaracion.ToString(SaveOptions.DisableFormatting)) });
                folio = 250000 + aceptadas.Count;
            }
            XElement total = Plantilla(regimen)?.Descendants("propiedad").FirstOrDefault(p => (string)p.Attribute("total") == "true");
            byte[] acuse = Pdf(new List<string>
            {
                "ACUSE DE RECIBO - DECLARACION ANUAL", string.Empty,
                "RFC: " + rfc,
                "Nombre: " + Nombre(contribuyente),
                "Ejercicio: " + ejercicio,
                "Numero de operacion: " + folio,
                "Fecha de presentacion: " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                "Importe a cargo: " + (total != null ? Valor(declaracion, (string)total.Attribute("claveinformativa")) : string.Empty),
                "Firmada: " + (Valor(declaracion, "43") == "true" ? "Si" : "No")
            });
            return Respuesta("1", Convert.ToBase64String(acuse));
        }

        /// <summary>
        /// 49 against the certificate in 48, over the original string of the return as it was
        /// signed: 49 left out by the transform, 28 and 24001 in the formats of the signing.
        /// </summary>
        private static bool FirmaValida(XDocument declaracion)
        {
            try
            {
                XDocument firmada = new XDocument(declaracion);
                FormatoFecha(firmada, "28", "dd-MMM.-yy");
                FormatoFecha(firmada, "24001", "yyyy-MM-dd");
                XslCompiledTransform transformacion = new XslCompiledTransform();
                transformacion.Load(Path.Combine(datos, "cadenaoriginal.xslt"));
                StringWriter cadena = new StringWriter();
                transformacion.Transform(firmada.CreateReader(), null, cadena);
                X509Certificate2 certificado = new X509Certificate2(Convert.FromBase64String(Valor(declaracion, "48")));
                using (RSA rsa = certificado.GetRSAPublicKey())
                {
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(cadena.ToString()), Convert.FromBase64String(Valor(declaracion, "49")), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void FormatoFecha(XDocument declaracion, string clave, string formato)
        {
            XElement propiedad = Campo(declaracion, clave);
            if (propiedad != null && propiedad.Value.Trim() != string.Empty)
                propiedad.Value = DateTime.Parse(propiedad.Value).ToString(formato, CultureInfo.GetCultureInfo("es-MX")).ToUpper();
        }

        private static byte[] HojaTrabajo(XDocument declaracion, string regimen)
        {
            XElement plantilla = Plantilla(regimen);
            List<string> lineas = new List<string> { "HOJA DE TRABAJO - " + (plantilla != null ? (string)plantilla.Element("diagramacion").Element("formulario").Attribute("nombre") : "Declaracion"), string.Empty };
            foreach (XElement entidad in declaracion.Root.Elements("entidad"))
            {
                XElement entidadPlantilla = plantilla?.Elements("entidad").FirstOrDefault(e => (string)e.Attribute("id") == (string)entidad.Attribute("id"));
                lineas.Add(((string)entidadPlantilla?.Attribute("nombre") ?? "Entidad " + (string)entidad.Attribute("id")).ToUpper());
                foreach (XElement propiedad in entidad.Elements("propiedad"))
                {
                    XElement campo = plantilla?.Descendants("propiedad").FirstOrDefault(p => (string)p.Attribute("claveinformativa") == (string)propiedad.Attribute("claveinformativa"));
                    if ((string)campo?.Attribute("oculto") != "true")
                        lineas.Add("   " + ((string)campo?.Attribute("etiqueta") ?? (string)propiedad.Attribute("claveinformativa")) + ": " + propiedad.Value);
                }
            }
            return Pdf(lineas);
        }

        private static string InicioSesion(HttpListenerContext c, System.Collections.Specialized.NameValueCollection forma)
        {
            XElement contribuyente = Contribuyente(forma["rfc"]);
            if (contribuyente == null || (string)contribuyente.Attribute("Contrasenia") != forma["contrasenia"])
                return FormularioSesion(c, "El RFC o la contraseña no son correctos.");

            string id = "_" + Guid.NewGuid().ToString("N");
            lock (bloqueo) sesiones.Add(id);
            XNamespace t = "http://schemas.xmlsoap.org/ws/2005/02/trust";
            var atributos = new[] { Tuple.Create("IdUsuario", (string)contribuyente.Attribute("Rfc")), Tuple.Create("NombreUsuario", Nombre(contribuyente)), Tuple.Create("TipoContribuyente", (string)contribuyente.Attribute("TipoPersona")) };
            // The SAML 1.1 assertion carries no signature and no conditions, unlike one from an
            // identity provider. RfcSesion accepts it only because its AssertionID was recorded in
            // sesiones above.
            string token = new XElement(t + "RequestSecurityTokenResponse", new XAttribute(XNamespace.Xmlns + "t", t),
                new XElement(t + "RequestedSecurityToken",
                    new XElement(saml + "Assertion", new XAttribute(XNamespace.Xmlns + "saml", saml), new XAttribute("AssertionID", id),
                        new XAttribute("MajorVersion", "1"), new XAttribute("MinorVersion", "1"), new XAttribute("Issuer", "nidp"),
                        new XAttribute("IssueInstant", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)),
                        new XElement(saml + "AttributeStatement", atributos.Select(a =>
                            new XElement(saml + "Attribute", new XAttribute("AttributeName", a.Item1), new XAttribute("AttributeNamespace", "nidp"),
                                new XElement(saml + "AttributeValue", a.Item2)))))))
                .ToString(SaveOptions.DisableFormatting);
            // The reply posts only wa and wresult. A WS-Federation issuer also returns the
            // request's wctx unchanged when one is given, and this stub ignores it.
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>PostIt</title></head><body><form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(HttpUtility.UrlDecode(c.Request.QueryString["wreply"] ?? "/")) + "\">"
                + "<input type=\"hidden\" name=\"wa\" value=\"wsignin1.0\"><input type=\"hidden\" name=\"wresult\" value=\"" + HttpUtility.HtmlAttributeEncode(token) + "\">"
                + "</form><p>Sesión iniciada.</p></body></html>";
        }

        private static string FormularioSesion(HttpListenerContext c, string error)
        {
            return Pagina("Inicio de sesión",
                "<form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(c.Request.Url.PathAndQuery) + "\">"
                + (error.Length > 0 ? "<p style=\"color:#b00\">" + HttpUtility.HtmlEncode(error) + "</p>" : string.Empty)
                + "<p><label>RFC <input name=\"rfc\" maxlength=\"13\"></label></p>"
                + "<p><label>Contraseña <input name=\"contrasenia\" type=\"password\"></label></p>"
                + "<p><button type=\"submit\">Enviar</button></p></form>");
        }

        /// <summary>
        /// The RFC of a sign-in token this stand-in issued, from the bearer value: Base64 of the
        /// HTML-encoded token. Null for anything else.
        /// </summary>
        private static string RfcSesion(string bearer)
        {
            try
            {
                XElement asercion = XDocument.Parse(HttpUtility.HtmlDecode(Texto(bearer))).Descendants(saml + "Assertion").First();
                lock (bloqueo)
                    if (!sesiones.Contains((string)asercion.Attribute("AssertionID")))
                        return null;
                return asercion.Descendants(saml + "Attribute").First(a => (string)a.Attribute("AttributeName") == "IdUsuario").Value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static XElement Contribuyente(string rfc)
        {
            return XDocument.Load(Path.Combine(datos, "Contribuyentes.xml")).Root.Elements("Contribuyente").FirstOrDefault(e => (string)e.Attribute("Rfc") == rfc);
        }

        private static string Nombre(XElement contribuyente)
        {
            return (string)contribuyente.Attribute("TipoPersona") == "F"
                ? contribuyente.Attribute("Nombre").Value + " " + contribuyente.Attribute("ApellidoPaterno").Value + " " + contribuyente.Attribute("ApellidoMaterno").Value
                : contribuyente.Attribute("RazonSocial").Value + " " + contribuyente.Attribute("TipoSociedad").Value;
        }

        private static XElement Plantilla(string regimen)
        {
            string archivo = Path.Combine(datos, "Plantillas", regimen + ".xml");
            return !string.IsNullOrEmpty(regimen) && regimen.All(char.IsDigit) && File.Exists(archivo) ? XElement.Load(archivo) : null;
        }

        private static JObject Catalogos()
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(datos, "Catalogos.json")));
        }

        private static string Descripcion(JObject catalogos, string catalogo, string id)
        {
            JToken entrada = catalogos[catalogo].FirstOrDefault(e => (string)e["Id"] == id);
            return entrada != null ? (string)entrada["Descripcion"] : id;
        }

        private static XElement Campo(XDocument declaracion, string clave)
        {
            return declaracion.Root.Elements("entidad").Elements("propiedad").FirstOrDefault(p => (string)p.Attribute("claveinformativa") == clave);
        }

        private static string Valor(XDocument declaracion, string clave)
        {
            XElement propiedad = Campo(declaracion, clave);
            return propiedad != null ? propiedad.Value : string.Empty;
        }

        private static XElement Propiedad(string clave, string valor)
        {
            return new XElement("propiedad", new XAttribute("claveinformativa", clave), valor);
        }

        private static string Respuesta(string codigo, string mensaje)
        {
            return JsonConvert.SerializeObject(Base64(new XElement("Respuesta", new XElement("Codigo", codigo), new XElement("Mensaje", mensaje)).ToString(SaveOptions.DisableFormatting)));
        }

        private static string Base64(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));
        }

        private static string Texto(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        private static string Pagina(string titulo, string cuerpo)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + titulo + "</title></head><body><h1>" + titulo + "</h1>" + cuerpo + "</body></html>";
        }

        /// <summary>
        /// A plain PDF of text lines in Helvetica, 48 lines a page.
        /// </summary>
        private static byte[] Pdf(List<string> lineas)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            List<string> objetos = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            List<string> hojas = new List<string>();
            for (int i = 0; i < lineas.Count; i += 48)
            {
                StringBuilder texto = new StringBuilder("BT /F1 11 Tf 50 800 Td 15 TL");
                foreach (string linea in lineas.Skip(i).Take(48))
                    texto.Append(" (" + linea.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '");
                texto.Append(" ET");
                objetos.Add("<< /Length " + latin1.GetByteCount(texto.ToString()) + " >>\nstream\n" + texto + "\nendstream");
                objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objetos.Count + " 0 R >>");
                hojas.Add(objetos.Count + " 0 R");
            }
            objetos[1] = "<< /Type /Pages /Kids [" + string.Join(" ", hojas) + "] /Count " + hojas.Count + " >>";
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> posiciones = new List<int>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(latin1.GetByteCount(pdf.ToString()));
                pdf.Append((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
            }
            int xref = latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int posicion in posiciones)
                pdf.Append(posicion.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return latin1.GetBytes(pdf.ToString());
        }

        private static void Responder(HttpListenerContext c, int estado, string tipo, string texto)
        {
            Responder(c, estado, tipo, Encoding.UTF8.GetBytes(texto));
        }

        private static void Responder(HttpListenerContext c, int estado, string tipo, byte[] contenido)
        {
            c.Response.StatusCode = estado;
            c.Response.ContentType = tipo + (tipo.StartsWith("application/pdf") ? string.Empty : "; charset=utf-8");
            c.Response.ContentLength64 = contenido.Length;
            c.Response.OutputStream.Write(contenido, 0, contenido.Length);
            c.Response.OutputStream.Close();
        }
    }
}
