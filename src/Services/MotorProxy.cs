/*
 * Fills placeholder sections of an HTML page hosted in a Windows Forms browser control, looking up
 * each target element id in appSettings. Nearly every write goes through LlenarDivHtml, which
 * writes only into an element whose content still equals the HTMLComodin placeholder, so a filled
 * section is not overwritten by these calls. MostrarMensaje works differently: it writes the alert
 * element directly, or shows a message box when that element cannot be found.
 * CargarDeclaracionNormal unpacks a Base64 XML preload, moves its DeclaracionVigente text into the
 * temporary template section and returns the remaining preload.
 */
using HostClientWindows.Modelo;
using HostClientWindows.Tools;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Windows.Forms;
using System.Xml.Linq;

namespace HostClientWindows.Services
{

    internal sealed class MotorProxy : IDisposable
    {
        private bool _isDisposed = false;

        /// <summary>
        /// When document is null or the alert id is missing, elemento stays null and the message
        /// box branch is taken.
        /// </summary>
        internal static void MostrarMensaje(HtmlDocument document, string mensaje, string origen = "")
        {
            HtmlElement elemento = null;
            if (document != null) elemento = document.Body.Children[ConfigurationManager.AppSettings["DIV_ALERTA"]];

            string alerta = ConfigurationManager.AppSettings["HTMLComodin"];
            // Passing the placeholder itself as mensaje writes the bare placeholder into the alert
            // element instead of JSON, which resets it.
            if (!mensaje.Equals(ConfigurationManager.AppSettings["HTMLComodin"]))
            {
                alerta = JsonConvert.SerializeObject(new MensajeAlerta { Origen = origen, Mensaje = mensaje });
            }
            if (elemento != null)
            {
                elemento.InnerHtml = alerta;
            }
            else
            {
                // The box shows the raw mensaje text, not the JSON, and the origen value is
                // dropped.
                MessageBox.Show(mensaje, "Declaraciones Anuales", MessageBoxButtons.OK);
            }
        }

        internal void CargarDatosPantallaInicio(HtmlElementCollection elementos, string declaraciones, string rfcs)
        {
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_DECLARACIONES"]], declaraciones);
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_RFC"]], rfcs);
        }

        public void CargarCatalogosConfiguracionHTML(HtmlElementCollection elementos, Catalogos catalogos)
        {
            // Each catalog is written on its own, so a missing or already filled section skips
            // only that catalog.
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_EJERCICIOS"]], catalogos.CatalogoEjercicios);
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_PERIODICIDADES"]], catalogos.CatalogoPeriodicidad);
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_PERIODOS"]], catalogos.CatalogoPeriodo);
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_TIPO_DECLARACIONES"]], catalogos.CatalogoTiposDeclaracion);
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_TIPO_COMPLEMENTARIOS"]], catalogos.CatalogoTiposComplementaria);
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_REGIMENES"]], catalogos.CatalogoRegimenes);
        }

        internal void CargarCatalogoSubRegimenHTML(HtmlElementCollection elementos, Catalogos catalogos)
        {
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_SUBREGIMENES"]], catalogos.CatalogoSubRegimenes);
        }

        internal void CargarCatalogoAreaHTML(HtmlElementCollection elementos, Catalogos catalogos)
        {
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_AREAS_GEOGRAFICAS"]], catalogos.CatalogoAreasGeograficas);
        }

        internal void CargarRevisionDeclaracion(HtmlElementCollection elementos, DatosRevisionDeclaracion datosRevision, string monto)
        {
            // The review data goes in as JSON wrapped in Base64, while the amount is written as
            // the plain string received.
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_HOJA_TRABAJO"]], Base64Converter.EncodeBase64(JsonConvert.SerializeObject(datosRevision)));
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_MONTO"]], monto);
        }

        internal void CargarDatosContribuyente(HtmlElementCollection elementos, string informacion)
        {
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_INFO_CONTRIBUYENTE"]], informacion);
        }
        internal void CargarDatosDeclaracionExistente(HtmlElement cuerpo, string informacion)
        {
            HtmlElement elemento = cuerpo.Children[ConfigurationManager.AppSettings["DIV_DECLARACION_EXISTENTE"]];
            // The section is created on demand as a hidden div appended to the body.
            if (elemento == null)
            {
                elemento = cuerpo.Document.CreateElement("div");
                elemento.Id = ConfigurationManager.AppSettings["DIV_DECLARACION_EXISTENTE"];
                elemento.SetAttribute("class", "zenlania-div-contenedores hide");
                // Seeding the placeholder is what lets the LlenarDivHtml call below accept the
                // write; without it the new div would stay empty.
                elemento.InnerHtml = ConfigurationManager.AppSettings["HTMLComodin"];
                cuerpo.AppendChild(elemento);
            }
            LlenarDivHtml(elemento, informacion);
        }

        /// <summary>
        /// Writes only when the element exists and its InnerHtml equals the placeholder exactly;
        /// otherwise the call does nothing and reports nothing.
        /// </summary>
        public void LlenarDivHtml(HtmlElement div, string datoElemento)
        {
            if (div != null && div.InnerHtml == ConfigurationManager.AppSettings["HTMLComodin"])
                div.InnerHtml = datoElemento;
        }

        public void CargarPlantillaTemporalXML(HtmlElementCollection elementos, string data)
        {
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_PLANTILLA_TEMPORAL"]], data);
        }

        public string CargarDeclaracionNormal(HtmlElementCollection elementos, string datosPrecarga)
        {
            // The preload is Base64-encoded XML. Only the text of its DeclaracionVigente element
            // goes into the temporary template section; the preload is returned without it.
            XDocument doc = XDocument.Parse(Base64Converter.DecodeBase64(datosPrecarga));
            // A preload whose root has no DeclaracionVigente child makes Element return null and
            // this line throw.
            string informacionPrecarga = doc.Root.Element("DeclaracionVigente").Value;

            // An empty declaration returns the caller's string unchanged, without re-encoding.
            if(!string.IsNullOrEmpty(informacionPrecarga))
            {
                LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_PLANTILLA_TEMPORAL"]], informacionPrecarga);
                // The element is cleared even if the template section was already filled and the
                // write above was skipped. For example, a preload holding "X" returns re-encoded
                // XML with an empty DeclaracionVigente.
                doc.Root.Element("DeclaracionVigente").Value = string.Empty;
                datosPrecarga = Base64Converter.EncodeBase64(doc.ToString());
            }
            return datosPrecarga;
        }

        public void CargarPrecargaHTML(HtmlElementCollection elementos, string datosPrecarga)
        {
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_PRECARGA"]], datosPrecarga);
        }

        internal void CargarPrecargaComplementaria(HtmlElementCollection elementos, string datosPrecarga)
        {
            LlenarDivHtml(elementos[ConfigurationManager.AppSettings["DIV_PRECARGA_COMP"]], datosPrecarga);
        }

        /// <summary>
        /// The class holds no resources, so disposing only sets the flag; repeated calls return at
        /// once.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) { return; }
            _isDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
