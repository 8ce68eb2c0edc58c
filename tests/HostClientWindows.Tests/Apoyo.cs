using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;
using HostClientWindows.Modelo;
using HostClientWindows.Services;
using HostClientWindows.Tools;
using Servicios;
using Xunit;

// The tests share the program's Data folder and the services' stand-in.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HostClientWindows.Tests
{
    internal static class Apoyo
    {
        internal const string RfcFisica = "LOPA800101AB1";
        internal const string RfcMoral = "CEJ010101AA1";
        internal static readonly string Datos = Application.StartupPath + "/Data";
        internal static readonly string Efirma = Path.Combine(Path.GetDirectoryName(typeof(Apoyo).Assembly.Location), "efirma");
        private static HttpListener servicios;

        /// <summary>
        /// Mono's System.Web, first used inside xunit's AppDomain, puts its web configuration
        /// system in place and the program's settings go unread (the program runs in the default
        /// domain, where this does not happen). The first use is made here and the settings'
        /// system is put back.
        /// </summary>
        static Apoyo()
        {
            ConfigurationManager.AppSettings.Get(0);
            PropertyInfo sistema = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object ajustes = sistema?.GetValue(null);
            HttpUtility.UrlEncode(HttpUtility.HtmlEncode(string.Empty));
            if (ajustes != null)
                typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { ajustes });
        }

        /// <summary>
        /// Starts the services' stand-in once, where the program's settings point, and empties
        /// the program's local files.
        /// </summary>
        internal static void Preparar()
        {
            lock (typeof(Apoyo))
            {
                if (servicios == null)
                    servicios = Servidor.Iniciar("http://" + ConfigurationManager.AppSettings["ACS_HOST_URL"] + "/");
            }
            if (Directory.Exists(Datos))
                Directory.Delete(Datos, true);
        }

        /// <summary>
        /// Signs in at the sign-in page as the browser does; the token of the PostIt page.
        /// </summary>
        internal static string IniciarSesion(string rfc, string contrasenia)
        {
            using (WebClient cliente = new WebClient())
            {
                string pagina = Encoding.UTF8.GetString(cliente.UploadValues(Utilerias.ObtenerUrlAutenticacion(), new NameValueCollection { { "rfc", rfc }, { "contrasenia", contrasenia } }));
                return HttpUtility.HtmlDecode(Regex.Match(pagina, "name=\"wresult\" value=\"([^\"]*)\"").Groups[1].Value);
            }
        }

        internal static Parametros Parametros(string rfc, string regimen, string ejercicio, string tipodeclaracion = "1")
        {
            return new Parametros { rfc = rfc, regimen = regimen, ejercicio = ejercicio, periodo = "035", tipodeclaracion = tipodeclaracion, tipocomplementaria = tipodeclaracion == "2" ? "1" : "0" };
        }

        /// <summary>
        /// The preload of the stand-in, kept on disk as frmPrincipal keeps it.
        /// </summary>
        internal static void GuardarPrecarga(Parametros parametros, string token)
        {
            Host host = new Host();
            MensajeUsuario precarga = host.LlenarMensajeUsuario(host.ObtenerDatosPrecarga(parametros, token), "PRECARGA");
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                repositorio.GuardarPreCarga(parametros, precarga.Mensaje);
            }
        }

        /// <summary>
        /// A wage-earner's return as the form page writes it (Base64).
        /// </summary>
        internal static string Declaracion(string rfc, string ejercicio, string impuesto = "1500.00")
        {
            string[] valores = { "1", ejercicio, "2", "1", "3", rfc, "4", "ANA LOPEZ PEREZ", "100", "385000.00", "103", impuesto,
                                 "28", "2026-04-30", "24001", "2026-04-29", "34", "", "37", "", "43", "", "48", "", "49", "", "50", "" };
            XElement entidad = new XElement("entidad", new XAttribute("id", "1"));
            for (int i = 0; i < valores.Length; i += 2)
                entidad.Add(new XElement("propiedad", new XAttribute("claveinformativa", valores[i]), valores[i + 1]));
            return Base64Converter.EncodeBase64(new XElement("declaracion", entidad).ToString());
        }

        internal static string Valor(string declaracion, string clave)
        {
            return XDocument.Parse(Base64Converter.DecodeBase64(declaracion)).Descendants("propiedad").First(p => (string)p.Attribute("claveinformativa") == clave).Value;
        }

        internal static string CambiarValor(string declaracion, string clave, string valor)
        {
            XDocument documento = XDocument.Parse(Base64Converter.DecodeBase64(declaracion));
            documento.Descendants("propiedad").First(p => (string)p.Attribute("claveinformativa") == clave).Value = valor;
            return Base64Converter.EncodeBase64(documento.ToString());
        }
    }
}
