/*
 * Shows the sign-in web page maximized and without a control box, then hands the resulting token
 * to the owning window. OnLoad opens the URL from Utilerias.ObtenerUrlAutenticacion and attaches
 * two browser handlers. webBrowser_Navigated reads the token from the page titled PostIt, marks
 * the session open and starts the logout navigation. webBrowser_DocumentCompleted closes the form
 * once state is SessionOpen. The state and tokenNovell fields carry this hand-off from one handler
 * to the other.
 */
using System;
using System.Windows.Forms;
using System.Configuration;

using HostClientWindows.Constantes;
using HostClientWindows.Tools;

namespace HostClientWindows.Formas
{
    /// <summary>
    /// Ventana de autenticación
    /// </summary>
    internal sealed class FrmAutenticacion : Form
    {
        #region Constructor

        /// <summary>
        /// Constructor por default de la forma
        /// </summary>
        public FrmAutenticacion()
        {
            InitializeComponent();
        }

        #endregion

        #region Eventos

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            webBrowser.Navigate(Utilerias.ObtenerUrlAutenticacion());
            webBrowser.Navigated += webBrowser_Navigated;
            webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;
        }

        /// <summary>
        /// Cierra la ventana cuando la sesión ya fue abierta
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender,
            WebBrowserDocumentCompletedEventArgs e)
        {
            try
            {
                // Any document that finishes loading after Navigated has set SessionOpen closes
                // the window. In every other state the event does nothing.
                switch(this.state)
                {
                    case NavigationState.SessionOpen:
                        this.Close();
                        break;
                    default:
                        break;
                }
            }
           catch (InvalidOperationException ioE)
           {
                // Each catch shows the full text of the inner exception when there is one,
                // otherwise of the exception itself.
                MessageBox.Show((ioE.InnerException ?? ioE).ToString());
           }
             catch (System.Net.HttpListenerException hlE)
           {
                MessageBox.Show((hlE.InnerException ?? hlE).ToString());
            }
           catch (Exception ex)
           {
                MessageBox.Show((ex.InnerException ?? ex).ToString());
            }
           
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            //Permite interceptar el token de autorización con solo entrar a la página a autorizar
            if (webBrowser.DocumentTitle == "PostIt"
                && string.IsNullOrEmpty(tokenNovell))
            {
                // Takes the value attribute of the wresult element in the page's first form. Once
                // any non-empty value is stored, even a failed one, the empty-token check above
                // keeps later PostIt pages from being read.
                tokenNovell = webBrowser.Document.Forms[0].Children["wresult"].GetAttribute("value");
                //Valida que el token sea correcto
                if (!string.IsNullOrEmpty(tokenNovell) && !tokenNovell.Contains("Authentication Failed"))
                { 
                    // The state is set before the logout navigation starts, so the
                    // DocumentCompleted handler closes the form when a later page finishes. The
                    // owner must be a frmPrincipal, because the token reaches it through a direct
                    // cast.
                    state = NavigationState.SessionOpen;
                    webBrowser.Navigate(ConfigurationManager.AppSettings["LOGOUT_NOVELL"]);
                    ((frmPrincipal)this.Owner).TokenNovell = tokenNovell;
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
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.IsWebBrowserContextMenuEnabled = false;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(816, 503);
            this.webBrowser.TabIndex = 0;
            // 
            // FrmAutenticacion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(816, 503);
            this.ControlBox = false;
            this.Controls.Add(this.webBrowser);
            this.Name = "FrmAutenticacion";
            this.Text = "Autenticación";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
        }

        #endregion

        #region Fields
        /// <summary>
        /// Keeps the default NavigationState value until a valid token sets SessionOpen. Only
        /// webBrowser_DocumentCompleted reads it.
        /// </summary>
        NavigationState state;
        private string tokenNovell;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser;
        #endregion
    }
}
