/*
 * Keeps a desktop client's declaration work as files under a Data folder beside the executable:
 * encoded declaration XML, base64 pre-load data, form templates, catalogues, PDF templates, and
 * acknowledgement and worksheet PDFs. File names come from ObtenerIdentificadorDeclaracion (rfc,
 * regimen, ejercicio, tipo, complementaria) or ObtenerIdentificadorPlantilla (regimen, ejercicio,
 * sub-regimes), both screened by NombreArchivo, so a writer and a later reader meet only when
 * given the same Parametros values. Several writers create the folder, remove the previous file
 * through EliminarArchivoTemporal and then write, while the readers do not check that the file
 * exists. A saved declaration is listed only while its pre-load .bin is present, and
 * ObtenerPreCargaLocal writes sub-regimes back into Parametros, which changes later template
 * names.
 */
using HostClientWindows.Modelo;
using HostClientWindows.Tools;
using Newtonsoft.Json;
using Zenlania.DeclaracionesAnuales.Entidad.Enumeracion;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace HostClientWindows.Services
{
    internal sealed class RepositorioLocal : IDisposable
    {
        #region members

        #region Rutas del componente

        /// <summary>
        /// Folders are joined to the startup path with "/", but the file paths below add "\\", so a
        /// full path mixes both separators, which Windows file APIs accept.
        /// </summary>
        private string FOLDER_DATOS_APLICACION = string.Concat(Application.StartupPath, "/Data");
        private string REPOSITORIO_DECLARACIONES = string.Concat(Application.StartupPath, "/Data/Declaraciones");
        private string REPOSITORIO_PLANTILLAS = string.Concat(Application.StartupPath, "/Data/Plantillas");
        private string REPOSITORIO_ACUSE_TEMP = string.Concat(Application.StartupPath, "/Data/Acuse");
        private string REPOSITORIO_PRECARGA_TEMP = string.Concat(Application.StartupPath, "/Data/PreCarga");
        private string REPOSITORIO_PLANTILLAS_PDF = string.Concat(Application.StartupPath, "/Data/PlantillasPdf");
        #endregion

        /// <summary>
        /// Only Dispose reads or sets this flag; the instance holds nothing but path strings, so
        /// disposing releases no resources.
        /// </summary>
        private bool _isDisposed;
        #endregion

        #region constructors
        public RepositorioLocal() { }
        #endregion

        /// <summary>
        /// Takes the inner HTML of the body child whose id or name is DVDECLARACION and stores it
        /// like any other declaration text; the page must contain that element or the indexer
        /// result is null and the call throws.
        /// </summary>
        public void GuardarDeclaracionDisco(System.Windows.Forms.WebBrowser navegador, Parametros parameters)
        {
            GuardarDeclaracionDisco(navegador.Document.Body.Children["DVDECLARACION"].InnerHtml, parameters);
        }

        /// <summary>
        /// Stores the text as the inner text of a single declaracion root element, so the markup is
        /// escaped rather than parsed; CargarDatosPlantillaTemporalXML later returns that same
        /// inner text.
        /// </summary>
        public void GuardarDeclaracionDisco(string cadenaDeclaracion, Parametros parameters)
        {
            if (!Directory.Exists(this.REPOSITORIO_DECLARACIONES))
            {
                Directory.CreateDirectory(this.REPOSITORIO_DECLARACIONES);
            }
            var documentoXML = new XmlDocument();
            var declaracionElement = documentoXML.CreateElement("declaracion");
            documentoXML.AppendChild(declaracionElement);
            declaracionElement.InnerText = cadenaDeclaracion;
            var identificadorDeclaracion = ObtenerIdentificadorDeclaracion(parameters);
            // The name is rfc-regimen-ejercicio-tipodeclaracion-complementaria, the same key used
            // for the pre-load .bin, the PDF template and the worksheet, which is how
            // ConsultarDeclaraciones and EliminarDeclaracion find the related files.
            var rutaArchivo = string.Concat(this.REPOSITORIO_DECLARACIONES, "\\", identificadorDeclaracion, ".xml");
            // Any earlier save for the same key is removed first; the StreamWriter below opens
            // with append false, so an existing file would be overwritten anyway.
            EliminarArchivoTemporal(rutaArchivo);

            using (TextWriter tw = new StreamWriter(rutaArchivo, false, Encoding.UTF8))
            {
                // The document passes through Base64Converter.CodeXMLFile before it is written;
                // the reader runs it through Base64Converter.Decrypt with the named RSA container,
                // so the two calls must stay paired.
                Base64Converter.CodeXMLFile(documentoXML);
                documentoXML.Save(tw);
            }
            // Only a null idForma is filled in, so a caller that already set one keeps it even if
            // it differs from the computed key.
            if (parameters.idForma == null)
            {
                parameters.idForma = identificadorDeclaracion;
            }
        }

        /// <summary>
        /// Builds a JSON list of saved declarations, each with a display name taken from its
        /// pre-load data and the idForma used to reopen it.
        /// </summary>
        public string ConsultarDeclaraciones()
        {
            if (!Directory.Exists(REPOSITORIO_DECLARACIONES))
            {
                Directory.CreateDirectory(REPOSITORIO_DECLARACIONES);
            }

            var listado = new List<Declaraciones>();

            foreach (var archivo in Directory.GetFiles(this.REPOSITORIO_DECLARACIONES, "*.xml"))
            {
                // The separator is the first and only character of the HTMLComodin setting
                // (Convert.ToChar throws unless the setting is one character long), and the name
                // must split into at least five parts or indexing throws. With '-' as separator,
                // RFC1-5-2023-N-0 gives rfc RFC1, regimen 5, ejercicio 2023, tipo N,
                // complementaria 0.
                var archivoData = Path.GetFileNameWithoutExtension(archivo).Split(Convert.ToChar(ConfigurationManager.AppSettings["HTMLComodin"]));
                var parametros = new Parametros
                {
                    rfc = archivoData[0],
                    regimen = archivoData[1],
                    ejercicio = archivoData[2],
                    tipodeclaracion = archivoData[3],
                    tipocomplementaria = archivoData[4]
                };

                // The .bin lookup rebuilds the key joined with '-', so it matches the file name
                // only when the separator setting is '-'.
                if (File.Exists(REPOSITORIO_PRECARGA_TEMP + "\\" + ObtenerIdentificadorDeclaracion(parametros) + ".bin"))
                {
                    XDocument xmlContenido = XDocument.Parse(ObtenerDatosArchivoPreCarga(parametros));
                    var datosContribuyente = new DatosContribuyente();
                    datosContribuyente.ejercicio = xmlContenido.Root.Element("Ejercicio").Value;
                    datosContribuyente.rfc = xmlContenido.Root.Elements("DatosGenerales").FirstOrDefault().Element("Rfc").Value;
                    datosContribuyente.regimentexto = xmlContenido.Root.Element("DescripcionRegimen").Value;
                    datosContribuyente.tipodeclaraciontexto = xmlContenido.Root.Element("TipoDeclaracion").Value;
                    // The complementary type is stored with its leading dash so that, when the
                    // element is absent, the display name simply ends after the declaration type
                    // instead of with a trailing dash.
                    datosContribuyente.tipocomplementariatexto = xmlContenido.Root.Element("TipoComplementaria") != null ? "-" + xmlContenido.Root.Element("TipoComplementaria").Value : string.Empty;

                    // Example: rfc RFC1, regimen text General, ejercicio 2023, type Normal and no
                    // complementary element give the name RFC1-General-2023-Normal.
                    listado.Add(new Declaraciones() { nombre = datosContribuyente.rfc + "-" + datosContribuyente.regimentexto + "-" + datosContribuyente.ejercicio + "-" + datosContribuyente.tipodeclaraciontexto + datosContribuyente.tipocomplementariatexto, idForma = ObtenerIdentificadorDeclaracion(parametros) });
                }
                else
                {
                    // A declaration without its pre-load data is not listed; it is copied to a
                    // .deleted file and the .xml removed. String.Replace changes every ".xml" in
                    // the full path, not only the extension.
                    File.Copy(archivo, archivo.Replace(".xml", ".deleted"), true);
                    EliminarArchivoTemporal(archivo);
                }
            }
            return JsonConvert.SerializeObject(listado);
        }

        /// <summary>
        /// Returns false on any exception, including an invalid name rejected by NombreArchivo;
        /// files removed before the failure stay removed.
        /// </summary>
        public bool EliminarDeclaracion(string archivoDeclaracion, string pdfTemporal)
        {
            try
            {
                EliminarArchivoTemporal(pdfTemporal);

                // archivoDeclaracion is expected to be the declaration key, since the four paths
                // below reuse it with the suffixes that GuardarDeclaracionDisco, GuardarPreCarga,
                // GuardarPlantillaPdf and GuardarHojaTrabajo give their files.
                archivoDeclaracion = NombreArchivo(archivoDeclaracion);
                var declaracion = REPOSITORIO_DECLARACIONES + "\\" + archivoDeclaracion + ".xml";
                var precarga = REPOSITORIO_PRECARGA_TEMP + "\\" + archivoDeclaracion + ".bin";
                var formatoBasePdf = REPOSITORIO_PLANTILLAS_PDF + "\\" + archivoDeclaracion + ".xml";
                var hojaTrabajoPdf = REPOSITORIO_ACUSE_TEMP + "\\" + archivoDeclaracion + ".pdf";

                // Each loop repeats File.Delete while Utilerias.IsFileLocked returns false; if it
                // returns true at the first check, that file is left in place and the method still
                // returns true.
                while (!Utilerias.IsFileLocked(declaracion))
                {
                    File.Delete(declaracion);
                }
                while (!Utilerias.IsFileLocked(precarga))
                {
                    File.Delete(precarga);
                }
                while (!Utilerias.IsFileLocked(formatoBasePdf))
                {
                    File.Delete(formatoBasePdf);
                }
                while (!Utilerias.IsFileLocked(hojaTrabajoPdf))
                {
                    File.Delete(hojaTrabajoPdf);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #region Plantillas

        /// <summary>
        /// Returns the stored template re-encoded with EncodeBase64, the same form
        /// CargarPlantillaXml received before decoding and saving it.
        /// </summary>
        public string CargarDatosPlantillaXML(Parametros parameters)
        {
            var documentoXML = new XmlDocument();
            // Clearing the resolver stops XmlDocument from fetching external DTDs or entities
            // named in the file.
            documentoXML.XmlResolver = null;

            if (!Directory.Exists(this.REPOSITORIO_PLANTILLAS))
            {
                Directory.CreateDirectory(this.REPOSITORIO_PLANTILLAS);
            }
            // The template key depends on regimen, ejercicio and subRegimenes, so it must be read
            // with the Parametros that were current when the template was saved.
            var rutaArchivo = string.Concat(this.REPOSITORIO_PLANTILLAS, "\\", ObtenerIdentificadorPlantilla(parameters), ".xml");
            documentoXML.Load(rutaArchivo);
            return Base64Converter.EncodeBase64(documentoXML.InnerXml);
        }

        public string CargarDatosPlantillaTemporalXML(Parametros parameters)
        {
            if (!Directory.Exists(REPOSITORIO_DECLARACIONES))
            {
                Directory.CreateDirectory(this.REPOSITORIO_DECLARACIONES);
            }
            // idForma must hold the declaration key, as GuardarDeclaracionDisco sets it when it
            // was null or as ConsultarDeclaraciones returns it.
            var rutaArchivo = string.Concat(REPOSITORIO_DECLARACIONES, "\\", NombreArchivo(parameters.idForma), ".xml");
            XmlDocument documentoXML = new XmlDocument();
            documentoXML.XmlResolver = null;
            documentoXML.Load(rutaArchivo);
            CspParameters cspParams = new CspParameters();
            // The key comes from a named CSP key container rather than a new in-memory key, so
            // decryption depends on that container being available to the process.
            cspParams.KeyContainerName = "XML_ENC_RSA_KEY";
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParams))
            {
                Base64Converter.Decrypt(documentoXML, rsa, "rsaKey");
            }
            var elemento = documentoXML.GetElementsByTagName("declaracion")[0] as XmlElement;
            // Only the text of the first declaracion element is returned, as GuardarDeclaracionDisco
            // stored it.
            return elemento.InnerText;
        }

        /// <summary>
        /// Reads the formulario element's nombre attribute from the stored template, falling back
        /// to "Declaración" when the attribute is absent; a missing diagramacion or formulario
        /// element throws instead.
        /// </summary>
        internal string ObtenerTituloRevision(Parametros parameters, HtmlElementCollection elementos)
        {
            var titulo = "Declaración";
            var data = CargarDatosPlantillaXML(parameters);
            var plantilla = XDocument.Parse(Base64Converter.DecodeBase64(data));
            var xAttribute = plantilla.Root.Element("diagramacion").Element("formulario").Attribute("nombre");
            if(xAttribute != null)
            {
                titulo = xAttribute.Value;
            }
            return titulo;
        }

        /// <summary>
        /// Fills the template and amount containers named by the DIV_PLANTILLA and DIV_MONTO
        /// settings, then keeps a decoded copy of the template on disk for CargarDatosPlantillaXML.
        /// </summary>
        public void CargarPlantillaXml(HtmlElementCollection elemento, string data, Parametros parameters)
        {
            using (MotorProxy motorProxy = new MotorProxy())
            {
                motorProxy.LlenarDivHtml(elemento[ConfigurationManager.AppSettings["DIV_PLANTILLA"]], data);
                motorProxy.LlenarDivHtml(elemento[ConfigurationManager.AppSettings["DIV_MONTO"]], parameters.monto);
            }
            if (!Directory.Exists(this.REPOSITORIO_PLANTILLAS))
            {
                Directory.CreateDirectory(this.REPOSITORIO_PLANTILLAS);
            }

            var documentoXML = new XmlDocument();
            documentoXML.XmlResolver = null;
            var rutaArchivo = string.Concat(this.REPOSITORIO_PLANTILLAS, "\\", ObtenerIdentificadorPlantilla(parameters), ".xml");
            // Surrounding double quotes are trimmed before base64 decoding; the div above receives
            // the untrimmed value.
            documentoXML.LoadXml(Base64Converter.DecodeBase64(data.Trim('\"')));
            documentoXML.Save(rutaArchivo);
        }

        public void GuardarCatalogoSubRegimen(Parametros parameters, Catalogos catalogosConfiguracion)
        {
            var nombre = "SubRegimenes";
            // Quotes are stripped before saving, and LlenarCatalogos strips them again on reading,
            // so either form of the text ends up unquoted.
            var catalogoSubRegimenes = Encoding.UTF8.GetBytes(catalogosConfiguracion.CatalogoSubRegimenes.Trim('\"'));
            GuardarCatalogo(parameters, catalogoSubRegimenes, nombre);
        }

        public void GuardarCatalogoArea(Parametros parameters, Catalogos catalogosConfiguracion)
        {
            var nombre = "AreasGeograficas";
            var catalogoAreas = Encoding.UTF8.GetBytes(catalogosConfiguracion.CatalogoAreasGeograficas.Trim('\"'));
            GuardarCatalogo(parameters, catalogoAreas, nombre);
        }

        private void GuardarCatalogo(Parametros parameters, byte[] contenido, string nombre)
        {
            if (!Directory.Exists(this.REPOSITORIO_PLANTILLAS))
            {
                Directory.CreateDirectory(this.REPOSITORIO_PLANTILLAS);
            }
            // Example: template key 5-2023-3-7 and nombre SubRegimenes give
            // 5-2023-3-7-SubRegimenes.bin; LlenarCatalogos rebuilds these two names literally, so
            // the nombre strings must match.
            var rutaArchivo = string.Concat(this.REPOSITORIO_PLANTILLAS, "\\", ObtenerIdentificadorPlantilla(parameters), "-", nombre, ".bin");

            // FileMode.Create truncates an existing catalogue, so no prior delete is needed here.
            using (var stream = new FileStream(rutaArchivo, FileMode.Create, FileAccess.ReadWrite))
            {
                stream.Write(contenido, 0, contenido.Length);
            }
        }

        /// <summary>
        /// Reads both catalogues saved by GuardarCatalogo back into the Catalogos object; it does
        /// not create the folder, and a missing file makes StreamReader throw.
        /// </summary>
        public void LlenarCatalogos(Parametros parameters, Catalogos catalogosConfiguracion)
        {
            var rutaCatalogoSubregimen = string.Concat(this.REPOSITORIO_PLANTILLAS, "\\", ObtenerIdentificadorPlantilla(parameters), "-", "SubRegimenes.bin");
            var rutaCatalogoArea = string.Concat(this.REPOSITORIO_PLANTILLAS, "\\", ObtenerIdentificadorPlantilla(parameters), "-", "AreasGeograficas.bin");
            
            using (var streamSubregimen = new StreamReader(rutaCatalogoSubregimen))
            {
                catalogosConfiguracion.CatalogoSubRegimenes = streamSubregimen.ReadToEnd().Trim('\"');
            }
            using (var streamArea = new StreamReader(rutaCatalogoArea))
            {
                catalogosConfiguracion.CatalogoAreasGeograficas = streamArea.ReadToEnd().Trim('\"');
            }
        }

        /// <summary>
        /// Removes the template, its two catalogues, the declaration's PDF template and the shared
        /// base PDF format for RevisionDeclaracion; the declaration XML, pre-load and worksheet are
        /// left for EliminarDeclaracion.
        /// </summary>
        public void EliminarPlantillas(Parametros parameters)
        {
            var plantilla = ObtenerIdentificadorPlantilla(parameters);
            var declaracion = ObtenerIdentificadorDeclaracion(parameters);
            // The base format name is formatted from the NOMBRE_FORMATO_BASE_PDF setting with the
            // enum value, while GuardarFormatoBasePdf formats the same setting with an int.
            var plantillaPdf = string.Format(ConfigurationManager.AppSettings["NOMBRE_FORMATO_BASE_PDF"], TipoDocumento.RevisionDeclaracion);
            EliminarArchivoTemporal(REPOSITORIO_PLANTILLAS + "\\" + plantilla + ".xml");
            EliminarArchivoTemporal(REPOSITORIO_PLANTILLAS_PDF + "\\" + declaracion + ".xml");
            EliminarArchivoTemporal(REPOSITORIO_PLANTILLAS_PDF + "\\" + plantillaPdf);
            EliminarArchivoTemporal(REPOSITORIO_PLANTILLAS + "\\" + ObtenerIdentificadorPlantilla(parameters) + "-" + "SubRegimenes.bin");
            EliminarArchivoTemporal(REPOSITORIO_PLANTILLAS + "\\" + ObtenerIdentificadorPlantilla(parameters) + "-" + "AreasGeograficas.bin");
        }
        #endregion

        /// <summary>
        /// Decodes the base64 response and reads its first Codigo and Mensaje elements; for Codigo
        /// "1" Mensaje carries the acknowledgement PDF in base64, otherwise Mensaje is returned as
        /// the text to show.
        /// </summary>
        public MensajeUsuario PresentarAcuse(string declaracion, Parametros parameters)
        {
            MensajeUsuario mensajeContribuyente = new MensajeUsuario();
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(Base64Converter.DecodeBase64(declaracion.Trim('\"')));
            mensajeContribuyente.Codigo = doc.GetElementsByTagName("Codigo").Item(0).InnerXml;
            if (mensajeContribuyente.Codigo == "1")
            {
                // A new GUID prefix gives each acknowledgement its own file, so repeated
                // submissions for the same rfc, regimen and ejercicio do not overwrite one
                // another.
                Guid idAcuse = Guid.NewGuid();
                string nombre = NombreArchivo(idAcuse.ToString() + "-" + parameters.rfc + "-" + parameters.regimen + "-" + parameters.ejercicio);
                // The PDF is decoded and the name validated before the try, so bad base64 or an
                // invalid name throws to the caller instead of producing the error message.
                byte[] archivoTemporalPDF = Convert.FromBase64String(doc.GetElementsByTagName("Mensaje").Item(0).InnerXml);
                try
                {
                    if (!Directory.Exists(this.REPOSITORIO_ACUSE_TEMP))
                    {
                        Directory.CreateDirectory(this.REPOSITORIO_ACUSE_TEMP);
                    }
                    var path = string.Empty;
                    // An absolute Windows path yields a file URI; its AbsoluteUri is returned for
                    // display, while LocalPath gives back the disk path used for writing.
                    if (Uri.TryCreate(this.REPOSITORIO_ACUSE_TEMP + "\\" + nombre + ".pdf", UriKind.RelativeOrAbsolute, out var uri))
                    {
                        path = uri.AbsoluteUri;
                    }
                    File.WriteAllBytes(uri.LocalPath, archivoTemporalPDF);
                    mensajeContribuyente.Mensaje = path;
                }
                catch
                {
                    // Any failure while creating the folder or writing turns the result into code
                    // "0" with a fixed message.
                    mensajeContribuyente.Codigo = "0";
                    mensajeContribuyente.Mensaje = "Hubo un error al generar el acuse";
                }
            }
            else
            {
                mensajeContribuyente.Mensaje = doc.GetElementsByTagName("Mensaje").Item(0).InnerXml;
            }
            return mensajeContribuyente;
        }

        /// <summary>
        /// Returns the worksheet path, or an empty string when no PDF bytes are given, in which
        /// case nothing is written.
        /// </summary>
        public string GuardarHojaTrabajo(Parametros parametros, byte[] datosPdf)
        {
            var direccion = string.Empty;
            if (datosPdf != null)
            {
                if (!Directory.Exists(REPOSITORIO_ACUSE_TEMP))
                {
                    Directory.CreateDirectory(REPOSITORIO_ACUSE_TEMP);
                }

                // The worksheet uses the declaration key, which lets EliminarDeclaracion find it
                // under the same name with .pdf.
                direccion = REPOSITORIO_ACUSE_TEMP + "\\" + ObtenerIdentificadorDeclaracion(parametros) + ".pdf";
                EliminarArchivoTemporal(direccion);
                using (var stream = new FileStream(direccion, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    stream.Write(datosPdf, 0, datosPdf.Length);
                }
            }
            return direccion;
        }

        /// <summary>
        /// Unlike the other queries this neither creates the folder nor throws when it is missing;
        /// it returns false.
        /// </summary>
        internal bool ExistenDeclaracionesLocales()
        {
            return Directory.Exists(REPOSITORIO_DECLARACIONES) && Directory.GetFiles(this.REPOSITORIO_DECLARACIONES, "*.xml").Length > 0;
        }

        public string ConsultarContribuyentes()
        {
            // The first '-' part of each file name is taken as the taxpayer id, e.g.
            // RFC1-5-2023-N-0.xml gives RFC1; this splits on '-' regardless of the HTMLComodin
            // setting.
            var catalogo = Directory.GetFiles(REPOSITORIO_DECLARACIONES, "*.xml").Select(f =>
            {
                return new Catalogo { Id = Path.GetFileName(f).Split('-')[0], Descripcion = Path.GetFileName(f).Split('-')[0] };
            }).Distinct().ToList();
            catalogo.Insert(0, new Catalogo { Id = "0", Descripcion = "Ver todos" });
            return JsonConvert.SerializeObject(catalogo);
        }

        /// <summary>
        /// Returns true only when a declaration file exists for the key built from these
        /// parameters; the folder is created if missing, so a first call returns false.
        /// </summary>
        public bool VerificarConfiguracion(Parametros parameters)
        {
            bool respuesta = false;

            if (!Directory.Exists(this.REPOSITORIO_DECLARACIONES))
            {
                Directory.CreateDirectory(REPOSITORIO_DECLARACIONES);
            }

            var rutaArchivo = string.Concat(this.REPOSITORIO_DECLARACIONES, "\\", ObtenerIdentificadorDeclaracion(parameters), ".xml");
            if (File.Exists(rutaArchivo))
            {
                respuesta = true;
            }

            return respuesta;
        }


        #region datosPrecarga

        /// <summary>
        /// Método para guardar los datos precargados
        /// </summary>
        public void GuardarPreCarga(Parametros parameters, string data)
        {
            if (!Directory.Exists(this.REPOSITORIO_PRECARGA_TEMP))
            {
                Directory.CreateDirectory(this.REPOSITORIO_PRECARGA_TEMP);
            }
            // The stored text is read back through DecodeBase64 by ObtenerDatosArchivoPreCarga, so
            // data is expected in the form that decoder accepts.
            var rutaArchivo = string.Concat(this.REPOSITORIO_PRECARGA_TEMP, "\\", ObtenerIdentificadorDeclaracion(parameters), ".bin");
            EliminarArchivoTemporal(rutaArchivo);
            var datosUTF8 = Encoding.UTF8.GetBytes(data);
            using (var stream = new FileStream(rutaArchivo, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                stream.Write(datosUTF8, 0, datosUTF8.Length);
            }
        }

        /// <summary>
        /// Builds the taxpayer data from the first DatosGenerales element: for TipoPersona "F" the
        /// name is Nombre plus both surnames, otherwise RazonSocial plus TipoSociedad. With no
        /// DatosGenerales, FirstOrDefault yields null and the next line throws.
        /// </summary>
        public DatosContribuyente ObtenerPreCargaLocal(Parametros parameters)
        {
            var precarga = XDocument.Parse(ObtenerDatosArchivoPreCarga(parameters));
            var datosContribuyente = precarga.Root.Elements("DatosGenerales").Select(elem => new DatosContribuyente()
            {
                rfc = elem.Element("Rfc").Value,
                nombre = elem.Element("TipoPersona").Value.Equals("F") ? string.Concat(elem.Element("Nombre").Value, " ", elem.Element("ApellidoPaterno").Value, " ", elem.Element("ApellidoMaterno").Value) : string.Concat(elem.Element("RazonSocial").Value, " ", elem.Element("TipoSociedad").Value),
                tipopersona = elem.Element("TipoPersona").Value
            }).FirstOrDefault();
            datosContribuyente.tipodeclaraciontexto = precarga.Root.Element("TipoDeclaracion") != null ? precarga.Root.Element("TipoDeclaracion").Value : string.Empty;
            datosContribuyente.tipocomplementariatexto = precarga.Root.Element("DescripcionTipoComplementaria") != null ? precarga.Root.Element("DescripcionTipoComplementaria").Value : string.Empty;
            datosContribuyente.periodotexto = precarga.Root.Element("DescripcionPeriodo") != null ? precarga.Root.Element("DescripcionPeriodo").Value : string.Empty;

            if (precarga.Root.Element("SubRegimenes") != null && precarga.Root.Element("SubRegimenes").HasElements)
            {
                // Writing subRegimenes back changes ObtenerIdentificadorPlantilla: IdCatalogo
                // values 3 and 7 give "3,7", turning template key 5-2023 into 5-2023-3-7. When the
                // element is absent or empty the previous value is kept.
                parameters.subRegimenes = string.Join(",", precarga.Root.Element("SubRegimenes").Elements("Catalogo").Select(x => x.Element("IdCatalogo").Value).ToArray());
            }

            // Unlike subRegimenes, the area is always overwritten, with an empty string when the
            // element is absent.
            parameters.areageografica = precarga.Root.Element("IdAreaGeografica") != null ? precarga.Root.Element("IdAreaGeografica").Value : string.Empty;

            return datosContribuyente;
        }
        #endregion

        /// <summary>
        /// Stores the decoded PDF template per declaration as UTF-8 text; ObtenerPlantillaPdf reads
        /// and parses the same path.
        /// </summary>
        public void GuardarPlantillaPdf(Parametros parameters, string data)
        {
            if (!Directory.Exists(this.REPOSITORIO_PLANTILLAS_PDF))
            {
                Directory.CreateDirectory(this.REPOSITORIO_PLANTILLAS_PDF);
            }
            var rutaArchivo = string.Concat(this.REPOSITORIO_PLANTILLAS_PDF, "\\", ObtenerIdentificadorDeclaracion(parameters), ".xml");
            EliminarArchivoTemporal(rutaArchivo);
            var datosUTF8 = Encoding.UTF8.GetBytes(Base64Converter.DecodeBase64(data));
            using (var stream = new FileStream(rutaArchivo, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                stream.Write(datosUTF8, 0, datosUTF8.Length);
            }
        }

        /// <summary>
        /// The file name comes from the NOMBRE_FORMATO_BASE_PDF format string with the numeric
        /// document type, and the text is stored as given, without base64 decoding.
        /// </summary>
        public void GuardarFormatoBasePdf(int tipoDocumento, string data)
        {
            if (!Directory.Exists(this.REPOSITORIO_PLANTILLAS_PDF))
            {
                Directory.CreateDirectory(this.REPOSITORIO_PLANTILLAS_PDF);
            }
            string rutaArchivo = string.Concat(this.REPOSITORIO_PLANTILLAS_PDF, "\\", string.Format(ConfigurationManager.AppSettings["NOMBRE_FORMATO_BASE_PDF"], tipoDocumento));
            var datosUTF8 = Encoding.UTF8.GetBytes(data);
            EliminarArchivoTemporal(rutaArchivo);
            using (var stream = new FileStream(rutaArchivo, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                stream.Write(datosUTF8, 0, datosUTF8.Length);
            }
        }

        private XDocument ObtenerPlantillaPdf(Parametros parameters)
        {
            var rutaArchivo = this.REPOSITORIO_PLANTILLAS_PDF + "\\" + ObtenerIdentificadorDeclaracion(parameters) + ".xml";
            XDocument plantilla;
            using (var reader = new StreamReader(rutaArchivo))
            {
                plantilla = XDocument.Parse(reader.ReadToEnd());
            }
            return plantilla;
        }

        private string ObtenerIdentificadorDeclaracion(Parametros parameters)
        {
            // Example: rfc RFC1, regimen 5, ejercicio 2023, type N, complementaria null, empty or
            // "undefined" gives RFC1-5-2023-N-0; any part containing a character invalid in file
            // names makes NombreArchivo throw.
            return NombreArchivo(parameters.rfc + "-" + parameters.regimen + "-" + parameters.ejercicio + "-" + parameters.tipodeclaracion + "-" + ((parameters.tipocomplementaria == "undefined" || string.IsNullOrEmpty(parameters.tipocomplementaria)) ? "0" : parameters.tipocomplementaria));
        }

        private string ObtenerIdentificadorPlantilla(Parametros parameters)
        {
            // Example: regimen 5, ejercicio 2023 and subRegimenes "3,7" give 5-2023-3-7; an empty
            // or "undefined" subRegimenes gives 5-2023.
            return NombreArchivo(parameters.regimen + "-" + parameters.ejercicio + ((parameters.subRegimenes == "undefined" || string.IsNullOrEmpty(parameters.subRegimenes)) ? string.Empty : "-" + string.Join("-", parameters.subRegimenes.Split(','))));
        }

        /// <summary>
        /// Rejects a name containing any character invalid in file names, e.g. '\\' or ':'; null
        /// and empty names are returned unchanged.
        /// </summary>
        private static string NombreArchivo(string nombre)
        {
            if (!string.IsNullOrEmpty(nombre) && nombre.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException("Nombre de archivo no válido.", nameof(nombre));
            }
            return nombre;
        }

        /// <summary>
        /// Reads the pre-load .bin written by GuardarPreCarga and decodes its base64 into the XML
        /// text that ConsultarDeclaraciones and ObtenerPreCargaLocal parse.
        /// </summary>
        internal string ObtenerDatosArchivoPreCarga(Parametros parameters)
        {
            var rutaArchivo = this.REPOSITORIO_PRECARGA_TEMP + "\\" + ObtenerIdentificadorDeclaracion(parameters) + ".bin";
            string data;
            using (var stream = new StreamReader(rutaArchivo))
            {
                data = stream.ReadToEnd();
            }
            return Base64Converter.DecodeBase64(data);
        }

        /// <summary>
        /// Null or empty paths are ignored; otherwise File.Delete is repeated while
        /// Utilerias.IsFileLocked returns false, so a file reported locked at the first check is
        /// kept.
        /// </summary>
        public void EliminarArchivoTemporal(string archivoTemporal)
        {
            if (!string.IsNullOrEmpty(archivoTemporal))
            {
                while (!Utilerias.IsFileLocked(archivoTemporal))
                {
                    File.Delete(archivoTemporal);
                }
            }
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
