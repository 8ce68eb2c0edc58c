/*
 * Hosts the local signing page and gathers what signing a declaration needs: the RFC set by the
 * caller, the key and certificate files the user picks, and the password typed in the page. The
 * page requests work by writing a JSON action into the operations div. A BehaviorDivCheck built in
 * MonitorearAccion watches that div and calls TimeHasChanged, which resets the div and dispatches
 * on the operation. Monitoring starts only after DocumentCompleted, because it reads the loaded
 * document body. On OPCONTINUAR, EjecutarFirma checks the inputs and passes them to an owning
 * frmPrincipal for signing.
 */
using System;
using System.Windows.Forms;

using System.Configuration;

using Newtonsoft.Json;

using System.Drawing;

using HostClientWindows.Modelo;
using HostClientWindows.Constantes;
using HostClientWindows.Tools;
using HostClientWindows.Services;

using FirmaDigital.Seguridad;
namespace HostClientWindows.Formas
{
    internal sealed class FrmFirma : Form
    {
        #region Constructor

        /// <summary>
        /// Instancia de la ventana firma
        /// </summary>
        public FrmFirma()
        {
            InitializeComponent();
        }

        #endregion

        #region Propiedades

        /// <summary>
        /// Url al motor.
        /// </summary>
        public string UrlFirma { get; set; }
        /// <summary>
        /// RFC del firmante
        /// </summary>
        public string RFCFirma { get; set; }
        /// <summary>
        /// Estado de la operación
        /// </summary>
        public NavigationState State { get; set; }
        /// <summary>
        /// Archivo llave privada
        /// </summary>
        public byte[] FileKey { get; set; }
        /// <summary>
        /// Certificado digital 
        /// </summary>
        public byte[] FileCer { get; set; }

        #endregion

        #region Eventos

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            AbrirPagina();
            webBrowserFirma.DocumentCompleted += webBrowserFirma_DocumentCompleted;
        }

        /// <summary>
        /// Evento al cambiar la acción solicitada por la página
        /// </summary>
        /// <param name="actionToDo"></param>
        internal void TimeHasChanged(string actionToDo)
        {
            // Null or "-" means there is no pending action. "-" is also the value this method
            // writes back, so if the watcher reports the reset, it is skipped.
            if (actionToDo != null && actionToDo != "-")
            {
                //hay que acceder al contenido del div y eliminarlo para que no se repita la acción
                Modelo.Accion accion = JsonConvert.DeserializeObject<Modelo.Accion>(actionToDo);
                webBrowserFirma.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]].InnerHtml = "-";
                // Any operation not listed here is ignored once the div has been reset.
                switch (accion.Operacion)
                {
                    case "OPUPLOADKEY":
                        // The watcher is stopped while the modal file dialog is open, and a fresh
                        // one replaces it afterwards.
                        actionCheck.BehaviorDivStop();
                        // A cancelled dialog returns null and keeps the key chosen earlier, whose
                        // name the page still shows.
                        FileKey = CargarArchivo(FileHelper.FileFilter.KeyFile, ConfigurationManager.AppSettings["DIV_KEY_FIRMA"]) ?? FileKey;
                        MonitorearAccion();
                        break;
                    case "OPUPLOADCER":
                        actionCheck.BehaviorDivStop();
                        FileCer = CargarArchivo(FileHelper.FileFilter.CertFile, ConfigurationManager.AppSettings["DIV_CER_FIRMA"]) ?? FileCer;
                        MonitorearAccion();
                        break;
                    case "OPCONTINUAR":
                        // The password comes from the Parametros of the page's JSON. The watcher
                        // is not stopped here, so the page can send OPCONTINUAR again after a
                        // validation message.
                        EjecutarFirma(accion.Parametros.contrasenia);
                        break;
                    case "OPSINFIRMA":
                        Close();
                        break;
                }
            }
        }
        #endregion

        #region Metodos

        /// <summary>
        /// The checks run in a fixed order: RFC, password, key file, certificate. The first one
        /// that is missing shows its message in the page and returns. A password made only of
        /// spaces counts as missing. ValidateHelper then checks that the certificate matches the
        /// RFC and that the trimmed password opens the key with that certificate.
        /// </summary>
        private void EjecutarFirma(string password)
        {
            if (string.IsNullOrEmpty(RFCFirma))
            {
                MostrarError("Capture su RFC");
                return;
            }
            if (password.Trim().Length <= 0)
            {
                MostrarError("Capture la contraseña de su clave privada");
                return;
            }
            if (FileKey == null)
            {
                MostrarError("Seleccione el archivo de su llave privada");
                return;
            }
            if (FileCer == null)
            {
                MostrarError("Seleccione el archivo de su certificado digital");
                return;
            }

            try
            {
                ValidateHelper helper = new ValidateHelper();                
                if (!helper.ValidaRFC(this.FileCer, RFCFirma))
                {
                    MostrarError("El RFC es incorrecto");
                    return;
                }
                if (!helper.ValidaLlave(password.Trim(), this.FileKey, this.FileCer))
                {
                    MostrarError("La contraseña es incorrecta");
                    return;
                }
                // Signing is passed to the owner only when it is a frmPrincipal. The window closes
                // in either case.
                if (this.Owner is HostClientWindows.frmPrincipal)
                {
                    ((HostClientWindows.frmPrincipal)(this.Owner)).FirmarDeclaracion(RFCFirma, this.FileCer, this.FileKey, password);
                }
                this.Close();
            }

            catch
            {               
                // Any exception from validation or signing ends up here. The page gets one generic
                // message, and the exception detail is discarded.
                MostrarError("Hubo un error al firmar la declaración");
            }
        }

        /// <summary>
        /// Errors go to the page through MotorProxy with signmodal.html, not to a Windows message
        /// box.
        /// </summary>
        private void MostrarError(string mensaje)
        {
            MotorProxy.MostrarMensaje(webBrowserFirma.Document, mensaje,
                "signmodal.html");
        }

        /// <summary>
        /// Returns the chosen file's bytes and writes its name into the div named by nombreDiv.
        /// When GetFile reports no file, it returns null and leaves the div unchanged.
        /// </summary>
        private byte[] CargarArchivo(FileHelper.FileFilter filtro, string nombreDiv)
        {
            FileHelper helper = new FileHelper();
            byte[] bytes = null;
            if (helper.GetFile(filtro))
            {
                webBrowserFirma.Document.Body.Children[nombreDiv].InnerHtml = helper.FileName;
                bytes = helper.bytesFile;
            }
            return bytes;
        }

        private void webBrowserFirma_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // The handler stays attached, so every completed document gets the RFC written into
            // the RFC div and a new watcher.
            webBrowserFirma.Document.Body.Children[ConfigurationManager.AppSettings["DIV_RFC_FIRMA"]].InnerHtml = this.RFCFirma;
            MonitorearAccion();
        }

        /// <summary>
        /// Abre la página del motor
        /// </summary>
        private void AbrirPagina()
        {
            Uri nextLocation = null;
            // DIRECTORIO_MOTOR is a format string with {0} as the startup path and {1} as
            // UrlFirma. For example, a format of "{0}\{1}" with C:\App and firma.html gives
            // C:\App\firma.html, which parses as an absolute file URI. If TryCreate fails, nothing
            // is loaded.
            if (Uri.TryCreate(string.Format(ConfigurationManager.AppSettings["DIRECTORIO_MOTOR"], Application.StartupPath, UrlFirma),
                UriKind.RelativeOrAbsolute, out nextLocation))
            {
                webBrowserFirma.Navigate(nextLocation);
            }
        }

        private void MonitorearAccion()
        {
            // Each call builds a new watcher and overwrites actionCheck, so BehaviorDivStop can
            // reach only the latest one.
            actionCheck = new BehaviorDivCheck();
            actionCheck.HtmlElementToCheck = webBrowserFirma.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]];
            actionCheck.TheTimeChanged += TimeHasChanged;        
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
            this.webBrowserFirma = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowserFirma
            // 
            this.webBrowserFirma.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserFirma.Location = new Point(0, 0);
            this.webBrowserFirma.MinimumSize = new Size(20, 20);
            this.webBrowserFirma.Name = "webBrowserFirma";
            this.webBrowserFirma.ScrollBarsEnabled = false;
            this.webBrowserFirma.Size = new Size(974, 426);
            this.webBrowserFirma.TabIndex = 0;
            this.webBrowserFirma.WebBrowserShortcutsEnabled = false;
            // 
            // FrmFirma
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(974, 426);
            this.Controls.Add(this.webBrowserFirma);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmFirma";
            this.Text = "Firma Declaración";
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Current watcher of the operations div. It is null until the first DocumentCompleted.
        /// </summary>
        private HostClientWindows.Tools.BehaviorDivCheck actionCheck; 
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowserFirma;
    }
}
