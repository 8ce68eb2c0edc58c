/*
 * Drives whole jobs through the services: catalogs, precarga and templates, worksheets, signing
 * and submission, and the raw HTTP channel. Each test first gets a session token where it needs
 * one, then calls Host, and for submissions passes the answer to RepositorioLocal to turn it into
 * a MensajeUsuario. Declarations submitted in one test can change what later precarga calls
 * return, which is why the complementaria test submits before asking again. Every result is
 * checked through its Codigo, its decoded XML or the bytes written to disk.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using HostClientWindows.Constantes;
using HostClientWindows.Modelo;
using HostClientWindows.Services;
using HostClientWindows.Tools;
using Newtonsoft.Json;
using Xunit;

namespace HostClientWindows.Tests
{
    /// <summary>
    /// The jobs that reach the services, through Host, CanalServicios and RepositorioLocal as
    /// frmPrincipal joins them, against the services' stand-in.
    /// </summary>
    public class ServiciosTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own Host and no
        /// DECLARACION carries over between tests.
        /// </summary>
        private readonly Host host = new Host();

        public ServiciosTests()
        {
            // Runs before every test, because the constructor runs once per test instance.
            Apoyo.Preparar();
        }

        [Fact]
        public void CatalogosDeConfiguracion()
        {
            Catalogos catalogos = host.ObtenerCatalogosConfiguracion();

            foreach (string catalogo in new[] { catalogos.CatalogoEjercicios, catalogos.CatalogoPeriodicidad, catalogos.CatalogoPeriodo, catalogos.CatalogoTiposDeclaracion, catalogos.CatalogoTiposComplementaria, catalogos.CatalogoRegimenes })
                Assert.NotEmpty(JsonConvert.DeserializeObject<List<Catalogo>>(catalogo));
            // This only matches if Catalogo equality compares Id and Descripcion, since a freshly
            // built object is searched for.
            Assert.Contains(new Catalogo { Id = "1", Descripcion = "Sueldos y salarios" }, JsonConvert.DeserializeObject<List<Catalogo>>(catalogos.CatalogoRegimenes));
            Assert.Contains(new Catalogo { Id = "2", Descripcion = "Complementaria" }, JsonConvert.DeserializeObject<List<Catalogo>>(catalogos.CatalogoTiposDeclaracion));
        }

        [Fact]
        public void PrecargaYPlantillaDeUnaDeclaracionNueva()
        {
            string token = Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025");
            Parametros parametros = Apoyo.Parametros(null, "1", "2025");
            // parametros has no RFC here, yet the precarga's RFC is checked below, so this call
            // must come before ObtenerDatosPrecarga.
            host.LlenarDatosContribuyente(token, parametros, OrigenDeclaracion.vacio);

            // The tag names which service the raw answer came from; the wrapped result's Codigo is
            // "1" on success, "2" for a refusal the service explains and "0" when the answer
            // cannot be read.
            MensajeUsuario precarga = host.LlenarMensajeUsuario(host.ObtenerDatosPrecarga(parametros, token), "PRECARGA");
            MensajeUsuario plantilla = host.LlenarMensajeUsuario(host.ObtenerPlantilla(parametros), "CARGA_PLANTILLAS");

            Assert.Equal("1", precarga.Codigo);
            XElement datosPrecarga = XElement.Parse(Base64Converter.DecodeBase64(precarga.Mensaje));
            Assert.Equal(Apoyo.RfcFisica, datosPrecarga.Element("DatosGenerales").Element("Rfc").Value);
            // Single fails the test if key 100 is missing or appears more than once.
            Assert.Equal("385000.00", datosPrecarga.Element("Valores").Elements().Single(p => (string)p.Attribute("claveinformativa") == "100").Value);
            Assert.Equal("1", plantilla.Codigo);
            IEnumerable<string> claves = XElement.Parse(Base64Converter.DecodeBase64(plantilla.Mensaje)).Descendants("propiedad").Select(p => (string)p.Attribute("claveinformativa"));
            // Except leaves only required keys the template lacks, so an empty result means all
            // are present; extra keys are allowed.
            Assert.Empty(new[] { "28", "24001", "34", "37", "43", "48", "49", "50" }.Except(claves));

            // The same parametros is reused with only the régimen changed, so the refusal comes
            // from the régimen alone.
            parametros.regimen = "3";
            MensajeUsuario sinPlantilla = host.LlenarMensajeUsuario(host.ObtenerPlantilla(parametros), "CARGA_PLANTILLAS");
            Assert.Equal(new[] { "2", "No existe una plantilla para el régimen 3" }, new[] { sinPlantilla.Codigo, sinPlantilla.Mensaje });

            // An answer that is not the expected XML yields code "0" and a fixed message naming
            // the tag's service, not an exception.
            MensajeUsuario ilegible = host.LlenarMensajeUsuario("<html>", "DATOS_PRECARGA");
            Assert.Equal(new[] { "0", "Hubo un error al obtener los datos del servicio de datos precarga" }, new[] { ilegible.Codigo, ilegible.Mensaje });
        }

        [Fact]
        public void PrecargaDeComplementariaTraeLaDeclaracionVigente()
        {
            string token = Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025");
            Parametros complementaria = Apoyo.Parametros(Apoyo.RfcFisica, "1", "2023", "2");

            // No 2023 declaration has been submitted yet in this test, so the complementaria has
            // nothing to build on.
            MensajeUsuario sinVigente = host.LlenarMensajeUsuario(host.ObtenerDatosPrecarga(complementaria, token), "PRECARGA");
            Assert.Equal(new[] { "2", "No existe una declaración presentada del ejercicio 2023 para complementar" }, new[] { sinVigente.Codigo, sinVigente.Mensaje });

            host.DECLARACION = Apoyo.Declaracion(Apoyo.RfcFisica, "2023", "777.00");
            // LlenarDatosPresentacion must run before EnviarDeclaracion; the submitted 777.00 is
            // what the later precarga returns as the current declaration.
            host.LlenarDatosPresentacion();
            host.EnviarDeclaracion(token);
            MensajeUsuario precarga = host.LlenarMensajeUsuario(host.ObtenerDatosPrecarga(complementaria, token), "PRECARGA");

            Assert.Equal("1", precarga.Codigo);
            XElement datos = XElement.Parse(Base64Converter.DecodeBase64(precarga.Mensaje));
            Assert.Equal("777.00", Apoyo.Valor(datos.Element("DeclaracionVigente").Value, "103"));
            Assert.Equal("Modificación de obligaciones", datos.Element("TipoComplementaria").Value);
        }

        [Fact]
        public void HojaDeTrabajoSeGuardaComoPdf()
        {
            Parametros parametros = Apoyo.Parametros(Apoyo.RfcFisica, "1", "2025");

            byte[] hoja = host.ObtenerHojaTrabajoByte(parametros, Apoyo.Declaracion(Apoyo.RfcFisica, "2025"));
            string ruta;
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                ruta = repositorio.GuardarHojaTrabajo(parametros, hoja);
            }

            Assert.StartsWith("%PDF", Encoding.ASCII.GetString(hoja));
            // The text search works on the raw PDF bytes, so the amount must appear uncompressed
            // in the stream.
            Assert.Contains("Ingresos por salarios: 385000.00", Encoding.GetEncoding(28591).GetString(hoja));
            // The file at the returned path must hold exactly the bytes the service returned.
            Assert.Equal(hoja, File.ReadAllBytes(ruta));
        }

        [Fact]
        public void FirmaConLaEfirmaDeMuestraYSuVerificacionAlEnviar()
        {
            string token = Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025");
            byte[] cer = File.ReadAllBytes(Path.Combine(Apoyo.Efirma, "LOPA800101AB1.cer"));
            byte[] key = File.ReadAllBytes(Path.Combine(Apoyo.Efirma, "LOPA800101AB1.key"));
            Parametros parametros = Apoyo.Parametros(Apoyo.RfcFisica, "1", "2025");
            host.DECLARACION = Apoyo.Declaracion(Apoyo.RfcFisica, "2025");
            host.LlenarDatosPresentacion();

            // The signed declaration comes back as a new string; host.DECLARACION stays unsigned
            // until assigned below.
            string firmada = host.FirmarDeclaracion(Apoyo.RfcFisica, cer, key, "Efirma2025", host.DECLARACION);

            // Key 48 must hold the certificate file itself in Base64, and the other keys carry
            // values the signing writes into the declaration.
            Assert.Equal(new[] { "true", Convert.ToBase64String(cer), "2026-04-30", "2026-04-29" }, new[] { "43", "48", "28", "24001" }.Select(c => Apoyo.Valor(firmada, c)));
            Assert.NotEmpty(Apoyo.Valor(firmada, "49"));
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                host.DECLARACION = firmada;
                Assert.Equal("1", repositorio.PresentarAcuse(host.EnviarDeclaracion(token), parametros).Codigo);
                // Changing key 103 after signing leaves the signature over old content, so the
                // service must refuse it with code "2".
                host.DECLARACION = Apoyo.CambiarValor(firmada, "103", "1.00");
                MensajeUsuario alterada = repositorio.PresentarAcuse(host.EnviarDeclaracion(token), parametros);
                Assert.Equal(new[] { "2", "La firma electrónica de la declaración no es válida" }, new[] { alterada.Codigo, alterada.Mensaje });
            }
        }

        [Fact]
        public void EnvioEscribeElAcuseYAvisaDeUnaDeclaracionRechazada()
        {
            string token = Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025");
            Parametros parametros = Apoyo.Parametros(Apoyo.RfcFisica, "1", "2025");
            host.DECLARACION = Apoyo.Declaracion(Apoyo.RfcFisica, "2025");
            host.LlenarDatosPresentacion();
            MensajeUsuario acuse;
            MensajeUsuario rechazo;
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                acuse = repositorio.PresentarAcuse(host.EnviarDeclaracion(token), parametros);
                // The second declaration uses a different RFC from the session's, so the service
                // rejects it.
                host.DECLARACION = Apoyo.Declaracion(Apoyo.RfcMoral, "2025");
                host.LlenarDatosPresentacion();
                rechazo = repositorio.PresentarAcuse(host.EnviarDeclaracion(token), parametros);
            }

            // host.DECLARACION now holds the rejected declaration, so these presentation values
            // are checked on the one last sent.
            Assert.Equal(new[] { "2", "1", "1" }, new[] { "34", "37", "50" }.Select(c => Apoyo.Valor(host.DECLARACION, c)));
            Assert.Equal("1", acuse.Codigo);
            // On success the message is a file URI; LocalPath turns it into a path to read the
            // acuse PDF.
            string pdf = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(new Uri(acuse.Mensaje).LocalPath));
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("RFC: LOPA800101AB1", pdf);
            Assert.Contains("Importe a cargo: 1500.00", pdf);
            Assert.Equal(new[] { "2", "El RFC de la declaración no corresponde al usuario autenticado" }, new[] { rechazo.Codigo, rechazo.Mensaje });
        }

        /// <summary>
        /// One channel, two calls: a text longer than a read with characters across reads, then a
        /// POST that answers with the content type it arrived with; an expired token fails.
        /// </summary>
        [Fact]
        public void CanalServiciosEntregaCadaRespuestaEnteraYNoCallaSusFallas()
        {
            // Each euro sign is three bytes in UTF-8, so the body is 4500 bytes and its multibyte
            // characters can split across reads.
            string texto = new string('€', 1500);
            HttpListener eco = new HttpListener();
            // The prefix sits under the configured service address so the channel's relative path
            // "eco/" reaches this listener.
            eco.Prefixes.Add(ConfigurationManager.AppSettings["SERVICIO_ZENLANIA"] + "eco/");
            eco.Start();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                while (eco.IsListening)
                {
                    HttpListenerContext c;
                    // Closing the listener makes GetContext throw; catching it ends the worker
                    // instead of leaving an unhandled exception on a pool thread.
                    try { c = eco.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    // A POST is answered with its own Content-Type so the test can see what the
                    // channel sent; anything else gets the long text.
                    byte[] cuerpo = Encoding.UTF8.GetBytes(c.Request.HttpMethod == "POST" ? c.Request.ContentType : texto);
                    c.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
                    c.Response.Close();
                }
            });
            try
            {
                string token = CanalServicios.ObtenerTokenAcceso();
                using (CanalServicios canal = new CanalServicios())
                {
                    Assert.Equal(texto, canal.GetProtectedResource(token, "eco/", new Dictionary<string, string>(), true, false, TipoConsulta.Consulta));
                    // The answer equals "application/xml" only if the request arrived as a POST
                    // carrying that content type.
                    Assert.Equal("application/xml", canal.GetProtectedResource(token, "eco/", new Dictionary<string, string> { { "contenido", "<a/>" } }, false, false, TipoConsulta.Consulta, false, "application/xml"));
                }
                // A fresh channel keeps the failing call from sharing state with the successful
                // ones above.
                using (CanalServicios canal = new CanalServicios())
                {
                    // An expired token must surface as a WebException rather than an empty or
                    // default answer.
                    Assert.Throws<WebException>(() => canal.GetProtectedResource("caducado", "catalogos/Regimenes/", new Dictionary<string, string>(), true, false, TipoConsulta.Consulta));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the listener's prefix is freed and the
                // worker loop stops.
                eco.Close();
            }
        }
    }
}
