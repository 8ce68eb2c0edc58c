/*
 * Shows the receipt page from the local engine directory, passes it the temporary PDF location in
 * Base64 and carries out the operations the page requests. OnLoad navigates to UrlAcuse. The first
 * top-level DocumentCompleted writes the encoded UrlPdfTemporal into the receipt div, starts the
 * BehaviorDivCheck watcher and detaches itself. From then on, TimeHasChanged closes the window,
 * copies the PDF to a path the user picks, or starts the payment URL.
 */
using System;
using System.Windows.Forms;
using System.Configuration;
using System.IO;
using System.Diagnostics;

using Newtonsoft.Json;
using HostClientWindows.Constantes;
using HostClientWindows.Tools;

namespace HostClientWindows
{
    internal sealed class FrmAcuse : Form
    {
        public FrmAcuse()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);  
            AbrirUrl();
            webBrowserAcuse.DocumentCompleted += webBrowserAcuse_DocumentCompleted;
        }

        /// <summary>
        /// Location of the temporary PDF. It must be set before the page finishes loading, because
        /// it is encoded into the page then, and it is parsed into UriPdfTemporal when saving.
        /// </summary>
        public string UrlPdfTemporal
        {
            get;
            set;
        }

        /// <summary>
        /// Url del acuse
        /// </summary>
        public string UrlAcuse
        {
            get;
            set;
        }

        public Uri UriPdfTemporal
        {
            get
            {
                // Cached on first access; UrlPdfTemporal must be an absolute URI by then.
                if(uriPdfTemporal == null)
                {
                    // Later changes to UrlPdfTemporal are not seen once this Uri is stored. A
                    // relative or malformed value throws here.
                    uriPdfTemporal = new Uri(UrlPdfTemporal);
                }
                return uriPdfTemporal;
            }
        }
        /// <summary>
        /// Indica el estado de la ventana
        /// </summary>
        public NavigationState State
        {
            get;
            set;
        }

        #region Web Browser Event


        private void webBrowserAcuse_DocumentCompleted(object sender,
            WebBrowserDocumentCompletedEventArgs e)
        {
            // Frames raise DocumentCompleted with their own URL, so only the event for the
            // top-level document, whose URL matches the browser's, is handled.
            if (webBrowserAcuse.Url.Equals(e.Url))
            {
                webBrowserAcuse.Document.Body.Children[ConfigurationManager.AppSettings["DIV_ACUSE"]].InnerHtml = Base64Converter.EncodeBase64(UrlPdfTemporal);
                MonitorearAccion();
                // Detaching makes this setup run once, so later loads create no extra watchers.
                webBrowserAcuse.DocumentCompleted -= webBrowserAcuse_DocumentCompleted;
            }
        }

        private void AbrirUrl()
        {
            Uri nextLocation = null;
            // {0} is the startup path and {1} is UrlAcuse. If no URI results, nothing is
            // navigated.
            if (Uri.TryCreate(string.Format(ConfigurationManager.AppSettings["DIRECTORIO_MOTOR"], Application.StartupPath, UrlAcuse),
                UriKind.RelativeOrAbsolute, out nextLocation))
            {
                webBrowserAcuse.Navigate(nextLocation);
            }
        }

        /// <summary>
        /// Le indica al monitor que vigile el div de operaciones.
        /// Cuando la página modifica la acción en esa etiqueta, el monitor invoca TimeHasChanged.
        /// </summary>
        private void MonitorearAccion()
        {
            actionCheck = new BehaviorDivCheck();
            actionCheck.HtmlElementToCheck = webBrowserAcuse.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]];
            actionCheck.TheTimeChanged += TimeHasChanged;        
        }
        #endregion

        #region Eventos
        internal void TimeHasChanged(string actionToDo)
        {
            // Null and the "-" reset value mean no action, so the "-" written back below is
            // skipped if the watcher reports it.
            if (actionToDo != null && actionToDo != "-")
            {
                //hay que acceder al contenido del div y eliminarlo para que no se repita la acción
                Modelo.Accion accion = JsonConvert.DeserializeObject<Modelo.Accion>(actionToDo);
                webBrowserAcuse.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]].InnerHtml = "-";
                // Only the close operation stops the watcher. Saving and paying leave it running
                // so the page can request more.
                switch (accion.Operacion)
                {
                    case "OPCERRARACUSE":
                        actionCheck.BehaviorDivStop();
                        Close();
                        break;
                    case "OPGUARDARACUSE":
                        SaveFileDialog save = new SaveFileDialog();
                        save.Filter = "Archivos PDF (*.pdf)|*.pdf|All files (*.*)|*.*";
                        if (save.ShowDialog().Equals(DialogResult.OK))
                        {                            
                            // LocalPath turns the file URI into a Windows path. The copy
                            // overwrites any existing file at the chosen name, and a cancelled
                            // dialog copies nothing.
                            File.Copy(UriPdfTemporal.LocalPath, save.FileName, true);
                        }
                        break;
                    case "OPPAGAR":
                        // Starts a process with the URL_PAGO setting as its file name.
                        ProcessStartInfo pagoProcess = new ProcessStartInfo(ConfigurationManager.AppSettings["URL_PAGO"]);
                        Process.Start(pagoProcess);

                        break;
                }
            }
        }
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
            this.webBrowserAcuse = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowserAcuse
            // 
            this.webBrowserAcuse.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserAcuse.IsWebBrowserContextMenuEnabled = false;
            this.webBrowserAcuse.Location = new System.Drawing.Point(0, 0);
            this.webBrowserAcuse.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserAcuse.Name = "webBrowserAcuse";
            this.webBrowserAcuse.Size = new System.Drawing.Size(791, 504);
            this.webBrowserAcuse.TabIndex = 2;
            this.webBrowserAcuse.WebBrowserShortcutsEnabled = false;
            // 
            // FrmAcuse
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(791, 504);
            this.ControlBox = false;
            this.Controls.Add(this.webBrowserAcuse);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmAcuse";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Acuse Declaración";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Watcher created by MonitorearAccion after the first load. It is null before that.
        /// </summary>
        private HostClientWindows.Tools.BehaviorDivCheck actionCheck; 
        /// <summary>
        /// Cache behind UriPdfTemporal, filled on first read.
        /// </summary>
        private Uri uriPdfTemporal;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowserAcuse;
    }
}
