/*
 * Shows the worksheet page from the local engine directory and lets the page close the window or
 * save the temporary PDF. OnLoad navigates to UrlHojaTrabajo. When the top-level document
 * completes, the Base64 form of UrlPdfTemporal goes into the DIV_ACUSE element, a BehaviorDivCheck
 * starts watching the operations div and the handler detaches. TimeHasChanged reads each JSON
 * action the page posts there, resets the div and carries out OPCERRARHOJATRABAJO or
 * OPGUARDARHOJATRABAJO.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using System.IO;

using Newtonsoft.Json;
using HostClientWindows.Constantes;
using HostClientWindows.Tools;


namespace HostClientWindows
{
    internal sealed class FrmHojaTrabajo : Form
    {
        #region Constructor

        public FrmHojaTrabajo()
        {
            InitializeComponent();
        }

        #endregion

        #region Propiedades

        /// <summary>
        /// Temporary PDF location. It is needed before the page finishes loading and again, as an
        /// absolute URI, when saving.
        /// </summary>
        public string UrlPdfTemporal { get; set; }

        /// <summary>
        /// Url de la hoja de trabajo
        /// </summary>
        public string UrlHojaTrabajo { get; set; }

        public Uri UriPdfTemporal
        {
            get
            {
                // Parsed once and kept. A null, relative or malformed UrlPdfTemporal throws here
                // when the user saves.
                if(uriPdfTemporal == null)
                {
                    uriPdfTemporal = new Uri(UrlPdfTemporal);
                }
                return uriPdfTemporal;
            }
        }
        /// <summary>
        /// Indica el estado de la ventana
        /// </summary>
        public NavigationState State { get; set; }

        #endregion

        #region Metodos


        #region Web Browser Event


        private void webBrowserHojaTrabajo_DocumentCompleted(object sender,
            WebBrowserDocumentCompletedEventArgs e)
        {
            // Frames report their own URL in DocumentCompleted, so only the top-level document,
            // whose URL matches the browser's, passes this check.
            if (webBrowserHojaTrabajo.Url.Equals(e.Url))
            {
                // The element is found through the DIV_ACUSE setting, the same one FrmAcuse uses.
                webBrowserHojaTrabajo.Document.Body.Children[ConfigurationManager.AppSettings["DIV_ACUSE"]].InnerHtml = Base64Converter.EncodeBase64(UrlPdfTemporal);
                MonitorearAccion();
                // Detaching limits the setup to a single run.
                webBrowserHojaTrabajo.DocumentCompleted -= webBrowserHojaTrabajo_DocumentCompleted;
            }
        }

        private void AbrirUrl()
        {
            Uri nextLocation = null;
            // {0} is the startup path and {1} is UrlHojaTrabajo. If no URI results, the window stays
            // blank.
            if (Uri.TryCreate(string.Format(ConfigurationManager.AppSettings["DIRECTORIO_MOTOR"], Application.StartupPath, UrlHojaTrabajo),
                UriKind.RelativeOrAbsolute, out nextLocation))
            {
                webBrowserHojaTrabajo.Navigate(nextLocation);
            }
        }

        /// <summary>
        /// Le indica al monitor que vigile el div de operaciones.
        /// Cuando la página modifica la acción en esa etiqueta, el monitor invoca TimeHasChanged.
        /// </summary>
        private void MonitorearAccion()
        {
            // A new watcher replaces any earlier reference in actionCheck, which is why
            // DocumentCompleted detaches after its first run.
            actionCheck = new BehaviorDivCheck();
            actionCheck.HtmlElementToCheck = webBrowserHojaTrabajo.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]];
            actionCheck.TheTimeChanged += TimeHasChanged;        
        }
        #endregion

        #region Eventos

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);  
            AbrirUrl();
            webBrowserHojaTrabajo.DocumentCompleted += webBrowserHojaTrabajo_DocumentCompleted;
        }

        internal void TimeHasChanged(string actionToDo)
        {
            // Null and "-" mean no pending action, so the "-" written back below is skipped if the
            // watcher reports it.
            if (actionToDo != null && actionToDo != "-")
            {
                //hay que acceder al contenido del div y eliminarlo para que no se repita la acción
                Modelo.Accion accion = JsonConvert.DeserializeObject<Modelo.Accion>(actionToDo);
                webBrowserHojaTrabajo.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]].InnerHtml = "-";
                switch (accion.Operacion)
                {
                    case "OPCERRARHOJATRABAJO":
                        // Only closing stops the watcher. After a save, the page can still request
                        // more actions.
                        actionCheck.BehaviorDivStop();
                        Close();
                        break;
                    case "OPGUARDARHOJATRABAJO":
                        SaveFileDialog save = new SaveFileDialog();
                        save.Filter = "Archivos PDF (*.pdf)|*.pdf|All files (*.*)|*.*";
                        if (save.ShowDialog().Equals(DialogResult.OK))
                        {                            
                            // LocalPath turns the file URI into a Windows path, and an existing
                            // file at the chosen name is overwritten. A cancelled dialog copies
                            // nothing.
                            File.Copy(UriPdfTemporal.LocalPath, save.FileName, true);
                        }
                        break;
                }
            }
        }
        #endregion

        #endregion

        #region Diseño

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.webBrowserHojaTrabajo = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowserHojaTrabajo
            // 
            this.webBrowserHojaTrabajo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserHojaTrabajo.IsWebBrowserContextMenuEnabled = false;
            this.webBrowserHojaTrabajo.Location = new System.Drawing.Point(0, 0);
            this.webBrowserHojaTrabajo.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserHojaTrabajo.Name = "webBrowserHojaTrabajo";
            this.webBrowserHojaTrabajo.Size = new System.Drawing.Size(791, 504);
            this.webBrowserHojaTrabajo.TabIndex = 2;
            // 
            // FrmHojaTrabajo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(791, 504);
            this.ControlBox = false;
            this.Controls.Add(this.webBrowserHojaTrabajo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FrmHojaTrabajo";
            this.Text = "Acuse Declaración";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Watcher of the operations div. It is null until the first top-level document completes.
        /// </summary>
        private HostClientWindows.Tools.BehaviorDivCheck actionCheck;
        private Uri uriPdfTemporal;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowserHojaTrabajo;
    }
}
