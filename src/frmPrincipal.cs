/*
 * Hosts a WebBrowser that shows local HTML pages and runs the annual-declaration workflow as a
 * state machine. The State field selects what webBrowser_DocumentCompleted starts when a page
 * finishes loading. It starts phases on the BackgroundWorker or the ThreadPool, and these fetch
 * data through Host or RepositorioLocal and push it into the page through CargarDatoDiv, which
 * marshals onto the UI thread. The page reports user actions as JSON in a hidden div watched by
 * BehaviorDivCheck. TimeHasChanged parses each action, updates State and parameters, navigates or
 * queues the next phase. Errors set mensaje and go through MostrarMensaje, which shows them in the
 * page or falls back to EjecutarAccionError to navigate to a recovery page.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using HostClientWindows.Constantes;
using HostClientWindows.Formas;
using HostClientWindows.Modelo;
using HostClientWindows.Tools;
using HostClientWindows.Services;
using Newtonsoft.Json;
using Zenlania.DeclaracionesAnuales.Entidad.Enumeracion;

namespace HostClientWindows
{
    /// <summary>
    /// The form lives on the UI thread, but much of its work runs on worker threads. Those threads
    /// reach controls only through the InvokeRequired wrappers ModificarTextoForma, MostrarMensaje,
    /// CargarDatoDiv and MonitorearAccion.
    /// </summary>
    internal sealed class frmPrincipal : Form
    {
        #region Atributos de clase
        /// <summary>
        /// Token de novell
        /// </summary>
        public string TokenNovell { 
            // LogOut clears the token through this property; every other member reads and writes
            // the tokenNovell field directly.
            get { return this.tokenNovell; }
            set { this.tokenNovell = value; }
        }
        /// <summary>
        /// Desplegar todos los compoenentes relacioandós con el título de la forma
        /// </summary>
        private const string TITULO = "Declaraciones Anuales";

        /// <summary>
        /// Instancia de capa de servicio
        /// </summary>
        private Host hostService;
        
        /// <summary>
        /// Writes data into elements of the loaded page. It is disposed both in
        /// frmPrincipal_FormClosing and in Dispose.
        /// </summary>
        private MotorProxy motorProxy;
        /// <summary>
        /// Temporizador de controles en pantalla (tiempo de espera de la carga de información)
        /// </summary>
        private System.Windows.Forms.Timer timerClose;
        /// <summary>
        /// Mensaje de usuario
        /// </summary>
        private string mensaje;
        /// <summary>
        /// Read and written from the UI thread and from worker threads. Its value when a page
        /// finishes loading decides which phase webBrowser_DocumentCompleted starts.
        /// </summary>
        private NavigationState State;
        /// <summary>
        /// Null until MonitorearAccion first runs, which replaces it each time. Handlers call
        /// BehaviorDivStop on it before most navigations.
        /// </summary>
        private BehaviorDivCheck actionCheck;
        /// <summary>
        /// Replaced by the sender in webBrowser_DocumentCompleted, which is webBrowser because that
        /// handler is attached only there. After the first completed page, both fields refer to the
        /// same control.
        /// </summary>
        private System.Windows.Forms.WebBrowser thisBrowser = new System.Windows.Forms.WebBrowser();
        /// <summary>
        /// token de autenticación de novell
        /// </summary>
        private string tokenNovell = string.Empty;
        /// <summary>
        /// Lleva los parámetros de navegación dentro de la app.
        /// </summary>
        private Parametros parameters;
        /// <summary>
        /// Last reply wrapped by the service. Codigo "1" means success, and Mensaje then carries
        /// the payload, such as the preload text.
        /// </summary>
        private MensajeUsuario mensajeUsuario;
        /// <summary>
        /// Created on the first OPENVIADOSF save. AbrirHojaTrabajo writes its Url, and LogOut sets
        /// it to null.
        /// </summary>
        private DatosRevisionDeclaracion datosRevision;
        /// <summary>
        /// Starts true and follows NetworkAvailabilityChanged. Network operations require both this
        /// flag and InternetConnectionCheck.IsConnectedToInternet.
        /// </summary>
        private bool hayConexion = true;
        /// <summary>
        /// While false, frmPrincipal_FormClosing cancels the close.
        /// </summary>
        private bool cierraForm = false;
        /// <summary>
        /// Preload text kept by ThreadLoadTemplateAsyncCall on a Codigo "1" reply. The later
        /// preload phases read it without downloading again, and the PRECARGA_DECLARACION branch of
        /// CargarDatoDiv overwrites it.
        /// </summary>
        private string cadenaPreCarga = string.Empty;
        /// <summary>
        /// Set true at the start of worker_DoWork and false in worker_RunWorkerCompleted.
        /// </summary>
        private bool trabajoEnCurso = false;
        /// <summary>
        /// BackgroundWorker.RunWorkerAsync throws InvalidOperationException while a previous run is
        /// busy. In webBrowser_DocumentCompleted that exception lands in the
        /// InvalidOperationException catch, which logs it and calls LogOut.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowser;
        #endregion
        #region Constructores
        /// <summary>
        /// InitializeComponent runs first so webBrowser exists before any handler can touch it.
        /// </summary>
        public frmPrincipal()
        {
            InitializeComponent();
            // NetworkChange.NetworkAvailabilityChanged is a static event; the handler only stores
            // the flag.
            NetworkChange.NetworkAvailabilityChanged +=
                new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

            worker = new BackgroundWorker();
            // DoWork runs on a pool thread. When RunWorkerAsync is called from the UI thread, as
            // in webBrowser_DocumentCompleted, RunWorkerCompleted is raised back on the UI thread.
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);
        }

        #endregion
        
        #region "THREAD 1.0"

        /// <summary>
        ///Metodos que se invocan para ser ejeutados por un thread qye checa el estatus de la aplicación
        ///y valida la ejecución de cada uno de ellos.
        /// </summary>
        private void ThreadProc(Object stateinfo)
        {
            // QueueUserWorkItem passes the FaseMotor boxed as the state object, so this unboxing
            // cast must match the enum type queued.
            FaseMotor faseMotor = (FaseMotor)stateinfo;

            // An exception must not leave this thread-pool callback, or the process ends; the
            // phases that reach it are the template downloads, so it is shown as theirs.
            try
            {
                // Phases not listed here do nothing on this path. The local-template, review and
                // reload phases run only through worker_DoWork.
                switch (faseMotor)
                {
                    case FaseMotor.CARGA_PANTALLA_INICIO:
                        {
                            // Reopening the start screen re-arms the close guard, so the next
                            // close is deferred again by frmPrincipal_FormClosing.
                            cierraForm = false;
                            string[] datosPantallaInicio = new string[2];

                            // Both lists are read and the repository disposed before the page is
                            // touched. Index 0 holds the declarations and index 1 the
                            // contributors, as the PANTALLA_INICIO branch of CargarDatoDiv
                            // expects.
                            using (RepositorioLocal servicioLocal = new RepositorioLocal())
                            {
                                datosPantallaInicio[0] = servicioLocal.ConsultarDeclaraciones();
                                datosPantallaInicio[1] = servicioLocal.ConsultarContribuyentes();
                            }

                            // CargarDatoDiv uses Invoke, so this pool thread waits until the page
                            // has been filled before MonitorearAccion starts watching the div.
                            CargarDatoDiv(datosPantallaInicio, "PANTALLA_INICIO");
                            MonitorearAccion();
                            break;
                        }
                    case FaseMotor.CARGA_PLANTILLA_NUEVA:
                        // TemplateLoaded is set before the download starts.
                        // ThreadLoadRegimenesCatalogs, ThreadLoadAreasCatalogs, the catalog
                        // loaders and TimeHasChanged test it to choose service data over disk data
                        // and to save catalogs locally.
                        State = NavigationState.TemplateLoaded;
                        ModificarTextoForma("Cargando Plantilla.. Espere....");
                        // Contributor data comes from the service before the template is
                        // requested, using the tokenNovell and parameters set by OPDESCARGA.
                        CargarDatoDiv(OrigenDeclaracion.servicio, "DATOS_CONTRIBUYENTE");
                        ThreadLoadTemplateAsyncCall();
                        break;
                    case FaseMotor.CARGA_CATALOGOS_CONFIGURACION:
                        // Reached from OPINFOCONCAR. This is the only phase that downloads the
                        // configuration catalogs.
                        ThreadLoadCatalogsAsyncCall();
                        break;
                    case FaseMotor.PRECARGA_NUEVA:
                        // Reached from OPCARGAAREASGEOGRAFICAS in the TemplateLoaded state. It
                        // uses the cadenaPreCarga already downloaded by
                        // ThreadLoadTemplateAsyncCall.
                        ThreadPreLoadAsyncCall();
                        break;
                    case FaseMotor.CARGA_DECLARACION_LOCAL:
                        //Generar e insertar los datos de la plantilla temporal guardada  
                        ThreadLoadDeclarationDataAsyncCall();
                        break;
                    // Reached from OPCARGOPLT or OPCARGADECLARACION. It starts the chain
                    // subregimen, then area (OPCARGASUBREGIMENES), then preload
                    // (OPCARGAAREASGEOGRAFICAS).
                    case FaseMotor.CARGA_CATALOGO_SUBREGIMEN:
                        ThreadLoadRegimenesCatalogs();
                        break;
                    case FaseMotor.CARGA_CATALOGO_AREA:
                        ThreadLoadAreasCatalogs();
                        break;
                    // Unlike CARGA_PLANTILLA_NUEVA, this case leaves State at
                    // LoadComplementaryTemplate. OPCARGOPLT and OPCARGAAREASGEOGRAFICAS test that
                    // state to take the complementary branches.
                    case FaseMotor.CARGA_COMPLEMENTARIA:
                        CargarDatoDiv(OrigenDeclaracion.servicio, "DATOS_CONTRIBUYENTE");
                        ModificarTextoForma("Cargando Plantilla.. Espere....");
                        ThreadLoadTemplateAsyncCall();
                        break;
                    // Reuses ThreadPreLoadAsyncCall. For a complementary tipodeclaracion,
                    // CargaDatosPrecarga routes the text to PRECARGA_DECLARACION, which stores the
                    // text returned by CargarDeclaracionNormal back into cadenaPreCarga.
                    case FaseMotor.CARGA_DECLARACION_VIGENTE:
                        ModificarTextoForma("Cargando Declaración Vigente.. Espere....");
                        ThreadPreLoadAsyncCall();
                        break;
                    case FaseMotor.PRECARGA_COMPLEMENTARIA:
                        ModificarTextoForma("Cargando Precarga.. Espere....");
                        // Writes the current cadenaPreCarga through the PRECARGA_COMPLEMENTARIA
                        // branch without saving it to disk.
                        ThreadPreLoadComplementaryAsyncCall();
                        break;
                }
            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al cargar la plantilla";
                Logger.RegistrarError(ex, this.mensaje);
                // MostrarMensaje shows the text in the page if a document exists. Without a
                // document, CARGA_PLANTILLAS sends the user back to steptwo.html with the
                // LoadCatalogs state.
                this.MostrarMensaje("CARGA_PLANTILLAS");
            }
        }

        #endregion
        #region "WORKER"
        /// <summary>
        /// EventHandler: Finalza la ejecución del backGroundWorker
        /// Verifica que la bandera de ejecución del Thread sea diferente de Null
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared before the error check, so the flag drops whether or not DoWork threw.
            trabajoEnCurso = false;
            // e.Result is only the phase that DoWork received. If DoWork threw, there is no
            // Result: the error is logged and shown instead.
            if (e.Error != null)
            {
                Logger.RegistrarError(e.Error, string.Empty);
                System.Windows.Forms.MessageBox.Show("Hubo un error, intente de nuevo");
                return;
            }
            // Valid because worker_DoWork assigns e.Result on every path that does not throw.
            FaseMotor faseMotor = (FaseMotor)e.Result;

            //Ejecuta la validación de la fase que fue terminada.
            switch (faseMotor)
            {
                case FaseMotor.CARGA_PLANTILLA_NUEVA:
                    break;
                case FaseMotor.PRECARGA_NUEVA:
                    break;
                case FaseMotor.CARGA_CATALOGOS_CONFIGURACION:
                    break;
            }

        }

        /// <summary>
        /// Eventhandler del backgroundWorker DO WORK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread. Every page access below goes through methods that Invoke onto
            // the UI thread, so each step finishes before the next one begins.
            FaseMotor faseMotor = (FaseMotor)e.Argument;
            trabajoEnCurso = true;
            switch (faseMotor)
            {
                // Same work as the CARGA_PANTALLA_INICIO case in ThreadProc. It is reached from
                // webBrowser_DocumentCompleted in the Logged state, which OnLoad and LogOut set
                // before navigating to steponeClient.html.
                case FaseMotor.CARGA_PANTALLA_INICIO:
                    {
                        cierraForm = false;
                        string[] datosPantallaInicio = new string[2];

                        using (RepositorioLocal servicioLocal = new RepositorioLocal())
                        {
                            datosPantallaInicio[0] = servicioLocal.ConsultarDeclaraciones();
                            datosPantallaInicio[1] = servicioLocal.ConsultarContribuyentes();
                        }

                        CargarDatoDiv(datosPantallaInicio, "PANTALLA_INICIO");
                        MonitorearAccion();
                        break;
                    }
                // Unlike the ThreadProc version, this case sets neither State nor the window text.
                case FaseMotor.CARGA_PLANTILLA_NUEVA:
                    CargarDatoDiv(OrigenDeclaracion.servicio, "DATOS_CONTRIBUYENTE");
                    ThreadLoadTemplateAsyncCall();
                    break;
                // Only contributor data and the title are set here, and the div is then watched.
                // The catalogs themselves arrive later, when the OPINFOCONCAR action queues
                // CARGA_CATALOGOS_CONFIGURACION.
                case FaseMotor.CARGA_CATALOGOS_CONFIGURACION:
                    CargarDatoDiv(OrigenDeclaracion.vacio, "DATOS_CONTRIBUYENTE");
                    ModificarTextoForma("Cargando Catálogos.. Espere....");
                    MonitorearAccion();
                    break;
                // Contributor data and template are both read from disk, so this path needs no
                // token or network.
                case FaseMotor.CARGA_PLANTILLA_LOCAL:
                    CargarDatoDiv(OrigenDeclaracion.disco, "DATOS_CONTRIBUYENTE");
                    ModificarTextoForma("Cargando Plantilla.. Espere....");
                    ThreadLoadTemporalTemplateAsyncCall();
                    //OJO: El estado de aplicación es precargado porque ya no es posible obtener una precarga
                    //Porque ha estado ausente el contribuyente del buzón tributario.
                    State = NavigationState.PreLoadComplete;
                    break;
                // Reached when stepFour.html completes in the CheckDeclaration state. The working
                // sheet is requested with hostService.DECLARACION, which OPENVIADOSF filled.
                case FaseMotor.REVISION_DECLARACION:
                    CargarDatoDiv(OrigenDeclaracion.disco, "DATOS_CONTRIBUYENTE");
                    ModificarTextoForma("Cargando Revisión.. Espere....");
                    ThreadLoadWorkingSheet();
                    State = NavigationState.PreLoadComplete;
                    break;
                // Reached after EjecutarAccionError handles RECARGA_PLANTILLAS, which sets
                // ReLoadTemplate once a send has returned Codigo "4" and the local templates were
                // deleted.
                case FaseMotor.RECARGA_PLANTILLA:
                    CargarDatoDiv(OrigenDeclaracion.disco, "DATOS_CONTRIBUYENTE");
                    ModificarTextoForma("Cargando Plantilla.. Espere....");
                    ThreadLoadTemplateAsyncCall();
                    State = NavigationState.PreLoadComplete;
                    break;
            }

            // Passes the phase to worker_RunWorkerCompleted, which casts e.Result back to
            // FaseMotor.
            e.Result = faseMotor;
        }

        #endregion

        #region Metodos

        /// <summary>
        /// Evento en cliente: evitar que se corte la conexión a internet para procesar las actividades
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // IsAvailable reports whether any network interface is up, not whether the Internet is
            // reachable. That is why callers also use InternetConnectionCheck.
            this.hayConexion = e.IsAvailable;
        }

        /// <summary>
        /// Cambiar el título de la forma.
        /// </summary>
        /// <param name="texto">Título que se mostrará</param>
        private void ModificarTextoForma(string texto)
        {
            // Invoke is synchronous, so a worker calling this waits until the title has changed.
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegadoMensaje(this.ModificarTextoForma), new object[] { texto });
                return;
            }

            this.Text = texto;
        }
        
        /// <summary>
        /// Evento que se execcute cuando se inicializa el browser
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // The services are created after the base load and before the first navigation,
            // because the first completed page may already use them.
            base.OnLoad(e);
            
            hostService = new Host();
            motorProxy = new MotorProxy();
            
            using (RepositorioLocal servicioLocal = new RepositorioLocal())
            {
                // With declarations already on disk, the user starts at the local list in the
                // Logged state without authenticating. Otherwise the authentication page opens.
                if (servicioLocal.ExistenDeclaracionesLocales())
                {
                    State = NavigationState.Logged;
                    this.RedireccionaPaginaEngine("steponeClient.html");
                }
                else
                {
                    this.RedireccionaAutenticacionNovel();
                }
            }

            // Navigated is attached here, after the first navigation has been requested.
            // Navigating and DocumentCompleted are attached in InitializeComponent.
            this.webBrowser.Navigated += new WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);

            
        }
        /// <summary>
        /// Evento para detectar que la forma está a punto de cerrarse.
        /// </summary>
        /// <param name="sender">Contenedor</param>
        /// <param name="e">Información del evento.</param>
        private void frmPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Trace: the first close arrives with cierraForm false and is cancelled, and the
            // session is cleared. After 1500 ms, timerClose_Tick sets cierraForm to true and calls
            // Close again, and that close is not cancelled.
            if (!cierraForm)
            {
                e.Cancel = true;
            }

            State = NavigationState.UnLogged;

            // LogOut sets State to Logged, replacing the UnLogged value set just before, and
            // navigates to steponeClient.html.
            LogOut();

            //Por cerrar sesión en novell
            motorProxy.Dispose();

            
            //Se pondrá un timer para que al final se tenga que ejecutar el cerrar
            timerClose = new System.Windows.Forms.Timer();
            // Tick runs on the UI thread because this is a Windows Forms timer.
            timerClose.Tick += new EventHandler(timerClose_Tick);
            this.timerClose.Interval = 1500;
            this.timerClose.Start();

        }

        /// <summary>
        /// Capturar el token que viene en el objeto navegador.
        /// </summary>
        /// <param name="sender">Componente que envía el evento.</param>
        /// <param name="e">Evento que la ejecutó.</param>
        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            WebBrowser navegador = (WebBrowser)sender;

            try
            {             
                // Token capture runs only while UnLogged. webBrowser_Navigating,
                // webBrowser_Navigated and webBrowser_DocumentCompleted all call InterceptarToken
                // in that state. Once a token is taken, State becomes SessionOpen and the later
                // calls skip it.
                if (this.State == NavigationState.UnLogged)
                {     
                    InterceptarToken(navegador);
                }
            }
            catch (InvalidOperationException iex)
            {
                // Shows the inner exception when there is one, otherwise the exception itself, and
                // then returns to the start page through LogOut.
                MessageBox.Show((iex.InnerException ?? iex).ToString());
                Logger.RegistrarError(iex, string.Empty);
                this.LogOut();
            }
            catch (System.Net.HttpListenerException hex)
            {
                MessageBox.Show((hex.InnerException ?? hex).ToString());
                Logger.RegistrarError(hex, string.Empty);
                this.LogOut();
            }
            catch (Exception ex)
            {
                MessageBox.Show((ex.InnerException ?? ex).ToString());
                Logger.RegistrarError(ex, string.Empty);
                this.LogOut();
            }
        }

        /// <summary>
        /// Evento que finalización de la carga de los elementos de la página, se ejecuta en dependencia
        /// del estado en el que se encuentre la aplicación.
        /// </summary>
        /// <param name="sender">Contenedor del evento</param>
        /// <param name="e">Evento de la página cargada.</param>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // Each completed page restores the title that webBrowser_Navigating replaced with
            // "Cargando...".
            this.Text = TITULO;
            WebBrowser webBrowser = (WebBrowser)sender;
            this.thisBrowser = webBrowser; 
              try
                {

              // Each state maps to the next step. Loads that can fail noisily run on the worker or
              // ThreadPool so the UI thread stays free while data is fetched.
              switch (this.State)
              {
                  //Logged in Novell
                  case NavigationState.SessionOpen:
                      // SessionOpen is set by InterceptarToken, which then navigates to the
                      // LOGOUT_NOVELL address. When that page completes, the catalog page
                      // steptwo.html opens in the LoadCatalogs state.
                      State = NavigationState.LoadCatalogs;
                      RedireccionaPaginaEngine("steptwo.html");

                      break;
                  //Logged OUT Novell
                  case NavigationState.SessionClosed:
                      // SessionClosed is set by OPHOME or OPCERRARS before they navigate to the
                      // same logout address. When it completes, LogOut clears the session and
                      // shows the start page.
                      LogOut();
                      break;

                  case NavigationState.UnLogged:
                      InterceptarToken(webBrowser);
                      break;

                  //Case: El usuario esta loggeado a Novell
                  case NavigationState.Logged:
                      //Carga la pantalla de inicio.
                      worker.RunWorkerAsync(FaseMotor.CARGA_PANTALLA_INICIO);
                      break;

                  // The subregimen configuration page (LoadCatalogsPhysics) starts the same phase
                  // as the normal catalog page.
                  case NavigationState.LoadCatalogs:
                  case NavigationState.LoadCatalogsPhysics:
                      //Carga la configuración de los catalogos, del catálogo y precarga.
                      worker.RunWorkerAsync(FaseMotor.CARGA_CATALOGOS_CONFIGURACION);
                      break;
                  // LoadTemplate runs on the ThreadPool, not on the worker, so its exceptions are
                  // handled by the catch in ThreadProc rather than by RunWorkerCompleted.
                  case NavigationState.LoadTemplate:
                      //Obtener la plantilla
                      ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.CARGA_PLANTILLA_NUEVA);
                      break;
                  case NavigationState.LoadTemporalTemplate:
                      //Obtener la información de la plantilla 
                      worker.RunWorkerAsync(FaseMotor.CARGA_PLANTILLA_LOCAL);
                      break;
                  case NavigationState.ReLoadTemplate:
                      //Recargar plantilla y componentes 
                      worker.RunWorkerAsync(FaseMotor.RECARGA_PLANTILLA);
                      break;
                  // Complementary declarations also use the ThreadPool; ThreadProc loads
                  // contributor data and the template for them.
                  case NavigationState.LoadComplementaryTemplate:
                      ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.CARGA_COMPLEMENTARIA);
                      break;
                  // Only stepFour.html starts the review. Both sides are lowered, so
                  // ".../StepFour.html" matches "stepfour.html"; other pages in this state do
                  // nothing.
                  case NavigationState.CheckDeclaration:
                      if (e.Url.AbsoluteUri.ToLower().Contains("stepFour.html".ToLower()))
                      {
                          worker.RunWorkerAsync(FaseMotor.REVISION_DECLARACION);
                      }
                      break;
              }
                }
                catch (InvalidOperationException iex)
                {
                    // Every error in starting a phase shows a message, is logged and ends with
                    // LogOut on the start page.
                    System.Windows.Forms.MessageBox.Show("Hubo una operación inválida");
                    Logger.RegistrarError(iex, string.Empty);
                    this.LogOut();
                }
                catch (System.Net.HttpListenerException hex)
                {
                    System.Windows.Forms.MessageBox.Show("Hubo un error, intente de nuevo");
                    Logger.RegistrarError(hex, string.Empty);
                    this.LogOut();
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Hubo un error, intente de nuevo");
                    Logger.RegistrarError(ex, string.Empty);
                    this.LogOut();
                }
        }

        #region Carga de periodos
        /// <summary>
        /// Carga la plantilla de acuerdo al periodo introduccido por el usuario
        /// </summary>
        private void ThreadLoadTemplateAsyncCall()
        {
            // Holds the service message of a failed template reply so the catch can show it
            // instead of the generic text.
            string mensajePrecarga = string.Empty;

            try
            {
                string respuesta = string.Empty;

                // The preload is requested before the template. If it is refused, the template is
                // never requested.
                string preloadData = this.hostService.ObtenerDatosPrecarga(this.parameters, this.tokenNovell);

                this.mensajeUsuario = this.hostService.LlenarMensajeUsuario(preloadData,
                                                                        "PRECARGA");
                
                // Any code other than "1", such as "4", shows the service text with origin
                // PRECARGA and stops here.
                if (this.mensajeUsuario.Codigo != "1")
                {
                    this.mensaje = this.mensajeUsuario.Mensaje;
                    this.MostrarMensaje("PRECARGA");
                    return;
                }
                else
                {
                    // Kept for PRECARGA_NUEVA and CARGA_DECLARACION_VIGENTE, which use it without
                    // calling the service again.
                    this.cadenaPreCarga = this.mensajeUsuario.Mensaje;
                }

                respuesta = this.hostService.ObtenerPlantilla(this.parameters);
                // The out parameter is assigned before ObtenerRespuestaMensaje throws on a non-"1"
                // code, so mensajePrecarga already holds the service message when the catch runs.
                this.ObtenerRespuestaMensaje(this.hostService.LlenarMensajeUsuario(respuesta, "CARGA_PLANTILLAS"), out mensajePrecarga);

                string templateString = mensajePrecarga;
                // From here on mensajePrecarga holds no service message, so a failure below is
                // shown with the generic one, not with the template.
                mensajePrecarga = string.Empty;

                // CargaDatosFormulario already calls MonitorearAccion, so the call on the next
                // line replaces that monitor with a new one.
                this.CargaDatosFormulario(templateString);
                this.MonitorearAccion();

            }
            catch (Exception ex)
            {
                // Trace: a template reply with code "2" and Mensaje "X" throws inside
                // ObtenerRespuestaMensaje, leaving "X" here, so "X" is shown. A failure in
                // CargaDatosFormulario finds the variable empty and shows the generic text.
                this.mensaje = string.IsNullOrEmpty(mensajePrecarga) ? "Hubo un error al cargar la plantilla" : mensajePrecarga;
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("CARGA_PLANTILLAS");
            }
        }

        /// <summary>
        /// Obtener el catalog de regimenes.
        /// </summary>
        private void ThreadLoadRegimenesCatalogs()
        {
            try
            {
                // Runs only for tipopersona "F" when parameters carry neither subRegimenes nor
                // areageografica. Otherwise it returns without writing any catalog to the page.
                if (this.hostService.DatosContribuyente.tipopersona.Equals("F"))
                {
                    if (string.IsNullOrEmpty(this.parameters.subRegimenes) &&
                           string.IsNullOrEmpty(this.parameters.areageografica))
                    {

                        // A freshly downloaded template reads the catalog from the service, and
                        // CargaCatalogoSubregimen then saves it. Other states read the copy saved
                        // on disk.
                        if (this.State == NavigationState.TemplateLoaded)
                        {
                            this.CargaCatalogoSubregimen(this.hostService.ObtenerCatalogoSubregimen());
                        }
                        else
                        {
                            using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                            {
                                Catalogos catalogos = new Catalogos();
                                // LlenarCatalogos is given the new Catalogos instance together
                                // with the current parameters before the instance is shown.
                                repositorioLocal.LlenarCatalogos(parameters, catalogos);
                                this.CargaCatalogoSubregimen(catalogos);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Mostrar el error y esperar confirmación para mostrar la pantalla.
                this.mensaje = "Hubo un error al cargar el catálog de regimenes";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("CARGA_PLANTILLAS");
                
            }
        }
        /// <summary>
        /// Obtener el catálogo de áreasgeográficas.
        /// </summary>
        private void ThreadLoadAreasCatalogs()
        {
            try
            {
                // The same gates as ThreadLoadRegimenesCatalogs apply, so both catalogs are loaded
                // or skipped together for a given parameters object.
                if (this.hostService.DatosContribuyente.tipopersona.Equals("F"))
                {
                    if (String.IsNullOrEmpty(this.parameters.subRegimenes) &&
                           String.IsNullOrEmpty(this.parameters.areageografica))
                    {

                        // The source follows the same rule as for subregimens: the service while
                        // TemplateLoaded, otherwise the disk copy read by LlenarCatalogos.
                        if (this.State == NavigationState.TemplateLoaded)
                        {
                            this.CargaCatalogoArea(this.hostService.ObtenerCatalogoArea());
                        }
                        else
                        {
                            using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                            {
                                Catalogos catalogos = new Catalogos();
                                repositorioLocal.LlenarCatalogos(parameters, catalogos);
                                this.CargaCatalogoArea(catalogos);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Mostrar el error y esperar confirmación para mostrar la pantalla.
                this.mensaje = "Hubo un error al cargar el catálogo de áreas";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("CARGA_PLANTILLAS");
            }
        }
        #endregion


        /// <summary>
        /// Cargar la plantilla y después mostrarla.
        /// </summary>
        private void ThreadLoadTemporalTemplateAsyncCall()
        {
            // Reads the template saved for these parameters. A failure uses origin CARGA_LOCAL,
            // which EjecutarAccionError maps to LogOut.
            try
            {
                string templateString = string.Empty;

                //Si hay plantilla en local, mostrar la plantilla local
                using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                {
                    // The repository is disposed before the page is filled, so the disk read is
                    // complete before the UI thread is invoked.
                    templateString = repositorioLocal.CargarDatosPlantillaXML(this.parameters);
                }

                this.CargaDatosFormulario(templateString);
            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al cargar datos de la plantilla";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("CARGA_LOCAL");
            }

        }

        /// <summary>
        /// Uses the preload text already held in cadenaPreCarga, so this phase makes no service
        /// call.
        /// </summary>
        private void ThreadPreLoadAsyncCall()
        {
            try
            {
                // CargaDatosPrecarga saves the text to disk before showing it.
                this.CargaDatosPrecarga(this.cadenaPreCarga);
            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al traer la precarga";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("PRECARGA");
            }
        }

        private void ThreadPreLoadComplementaryAsyncCall()
        {
            try
            {
                // Unlike CargaDatosPrecarga, this path writes the text into the page without
                // saving it.
                this.CargaDatosPrecargaComplementaria(this.cadenaPreCarga);
            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al traer la precarga";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("PRECARGA");
            }
        }

        private void ThreadLoadCatalogsAsyncCall()
        {
            try
            {
                // The only catalog download from the service. A failure uses origin CATALOGOS,
                // which EjecutarAccionError maps to LogOut.
                Catalogos catalogosConfiguracion = this.hostService.ObtenerCatalogosConfiguracion();
                this.CargaCatalogos(catalogosConfiguracion);
            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al cargar los catalogos";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("CATALOGOS");
            }
        }

        /// <summary>
        /// Mostrar un mensaje
        /// </summary>
        private void MostrarMensaje(string origen)
        {
            // Invoke blocks the calling thread until the message has been written into the page.
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegadoMensaje(this.MostrarMensaje), new object[] { origen });
                return;
            }

            // Called even when Document is null; the check below decides whether to wait for the
            // page or to recover at once.
            MotorProxy.MostrarMensaje(this.webBrowser.Document, this.mensaje, origen);
            
            //Aquí debe de iniciar el timer para hacer la comprobación
            if (this.webBrowser.Document != null)
            {
                this.MonitorearAccion();
                return;
            }

            this.EjecutarAccionError(origen);
        }
        /// <summary>
        /// Cargar datos en div oculto en el html
        /// </summary>
        /// <param name="dato">Objeto que será cargado</param>
        /// <param name="origen">Origen del valor que se debera de cargar en l div</param>
        private void CargarDatoDiv(object dato, string origen)
        {
            // Invoke makes worker callers wait until the page has been written, which keeps the
            // phase steps in order.
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegadoDiv(this.CargarDatoDiv), new object[] { dato, origen });
                return;
            }

            // The origin decides how dato is cast, so a mismatched pair throws
            // InvalidCastException. Unknown origins do nothing.
            switch (origen)
            {
                case "PANTALLA_INICIO":
                    string[] datosPantallaInicio = (string[])dato;
                    // Expects a string[2]: index 0 holds the declarations list and index 1 the
                    // contributors list.
                    motorProxy.CargarDatosPantallaInicio(this.thisBrowser.Document.Body.Children, datosPantallaInicio[0], datosPantallaInicio[1]);
                    break;

                case "CATALOGOS":
                    motorProxy.CargarCatalogosConfiguracionHTML(this.thisBrowser.Document.Body.Children, (Catalogos)dato);
                    break;

                case "CATALOGO_SUBREGIMEN":
                    motorProxy.CargarCatalogoSubRegimenHTML(this.thisBrowser.Document.Body.Children, (Catalogos)dato);
                    break;

                case "CATALOGO_AREA":
                    motorProxy.CargarCatalogoAreaHTML(this.thisBrowser.Document.Body.Children, (Catalogos)dato);
                    break;

                // The template XML is written by the repository together with parameters.
                case "CARGA_PLANTILLAS":
                    using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                    {
                        repositorioLocal.CargarPlantillaXml(this.thisBrowser.Document.Body.Children, (string)dato, this.parameters);
                    }
                    break;

                case "PRECARGA":
                    motorProxy.CargarPrecargaHTML(this.webBrowser.Document.Body.Children, (string)dato);
                    break;
                
                case "PRECARGA_DECLARACION":
                    // The return value replaces cadenaPreCarga, so later phases that read it get
                    // the text returned by CargarDeclaracionNormal.
                    this.cadenaPreCarga = motorProxy.CargarDeclaracionNormal(this.webBrowser.Document.Body.Children, (string)dato);
                    break;
                
                case "DECLARACION_TEMPORAL":
                    motorProxy.CargarPlantillaTemporalXML(this.thisBrowser.Document.Body.Children, (string)dato);
                    break;
        
                case "PRECARGA_COMPLEMENTARIA":
                    motorProxy.CargarPrecargaComplementaria(this.webBrowser.Document.Body.Children, (string)dato);
                    break;

                // dato is an OrigenDeclaracion. The contributor data is fetched with tokenNovell
                // and parameters on the UI thread before it is written.
                case "DATOS_CONTRIBUYENTE":
                    motorProxy.CargarDatosContribuyente(this.webBrowser.Document.Body.Children, this.hostService.LlenarDatosContribuyente(this.tokenNovell, this.parameters, (OrigenDeclaracion) dato, string.Empty));
                    break;

                // dato is ignored. The working-sheet Url comes from datosRevision, and the amount
                // is the Base64 monto stored by OPENVIADOSF.
                case "HOJA_TRABAJO":
                    motorProxy.CargarRevisionDeclaracion(this.webBrowser.Document.Body.Children, this.datosRevision, this.parameters.monto);
                    break;
                case "CONFIG_DECLARACION_EXISTENTE":
                    // Receives the document Body itself, not its children as the other branches
                    // do.
                    motorProxy.CargarDatosDeclaracionExistente(this.webBrowser.Document.Body, (string)dato);
                    break;
            }
            
        }

        /// <summary>
        /// Reads the temporary copy saved for parameters, including the user's edits, not the plain
        /// template read by ThreadLoadTemporalTemplateAsyncCall.
        /// </summary>
        private void ThreadLoadDeclarationDataAsyncCall()
        {
            try
            {
                string templateString = string.Empty;

                using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                {
                    templateString = repositorioLocal.CargarDatosPlantillaTemporalXML(this.parameters);
                }

                this.CargaDatosDeclaracion(templateString);
            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al cargar los datos de plantilla temporal";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("CARGA_LOCAL");
            }

        }

        private void ThreadLoadWorkingSheet()
        {
            try
            {
                // hostService.DECLARACION must already hold the declaration HTML; OPENVIADOSF sets
                // it before navigating to stepFour.html.
                byte[] contenidoHoja = this.hostService.ObtenerHojaTrabajoByte(this.parameters, this.hostService.DECLARACION);
                this.AbrirHojaTrabajo(contenidoHoja);
            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al obtener la hoja de trabajo";
                Logger.RegistrarError(ex, this.mensaje);
                this.MostrarMensaje("HOJA_TRABAJO");
            }
        }
        /// <summary>
        /// Cargar una nueva plantilla
        /// </summary>
        /// <param name="template">Ruta de la plantilla con el formato base.</param>
        private void CargaDatosFormulario(string template)
        {
            // Writes the template, restores the title and starts watching the div, in that order,
            // all on the UI thread.
            this.CargarDatoDiv(template, "CARGA_PLANTILLAS");
            this.ModificarTextoForma(TITULO);
            this.MonitorearAccion();
        }

        private void GuardarPlantillaPdf(string template, string formatoBase)
        {
            using (RepositorioLocal repositorioLocal = new RepositorioLocal())
            {
                repositorioLocal.GuardarPlantillaPdf(parameters, template);
                // parameters.tipodocumento must have a value: .Value on a null Nullable<int>
                // throws InvalidOperationException.
                repositorioLocal.GuardarFormatoBasePdf(parameters.tipodocumento.Value, formatoBase);
            }

            this.ModificarTextoForma(TITULO);
            this.MonitorearAccion();
        }

        /// <summary>
        /// Cargar datos de precarga para ser mostrados en el navegador.
        /// </summary>
        /// <param name="preloadData">Ruta del archivo de precarga generado a partir del formato base.</param>
        private void CargaDatosPrecarga(string preloadData)
        {
            // The preload is saved to disk before it is shown, so later local loads can reuse it.
            using (RepositorioLocal repositorioLocal = new RepositorioLocal())
            {
                repositorioLocal.GuardarPreCarga(this.parameters, preloadData);
            }

            // Compared with the DECLARACION_COMPLEMENTARIA setting. A complementary declaration
            // leaves State unchanged and stores the text returned by CargarDeclaracionNormal; any
            // other type marks the preload complete.
            if (this.parameters.tipodeclaracion == ConfigurationManager.AppSettings["DECLARACION_COMPLEMENTARIA"])
            {
                this.CargarDatoDiv(preloadData, "PRECARGA_DECLARACION");
            }
            else
            {
                this.CargarDatoDiv(preloadData, "PRECARGA");
                this.State = NavigationState.PreLoadComplete;
                // Clearing mensajeUsuario here pairs with OPCARGODECLARACION, which reads
                // mensajeUsuario only while State is not PreLoadComplete.
                this.mensajeUsuario = null;
            }
            this.MonitorearAccion();
        }       
        
        private void CargaDatosPrecargaComplementaria(string preloadData)
        {
            this.CargarDatoDiv(preloadData, "PRECARGA_COMPLEMENTARIA");     
            this.MonitorearAccion();
        }    
        
        /// <summary>
        /// Cargar los catálogos de la declaración 
        /// </summary>
        /// <param name="catalogosConfiguracion">Catalogos a cargar</param>
        private void CargaCatalogos(Catalogos catalogosConfiguracion)
        {
            // Only writes the page and the title. The div keeps being watched by the monitor that
            // was already running.
            this.CargarDatoDiv(catalogosConfiguracion, "CATALOGOS");
            this.ModificarTextoForma(TITULO);
        }

        /// <summary>
        /// Cargar los catálogos de subregimenes y áreas geográficas
        /// </summary>
        /// <param name="catalogosConfiguracion">Catalogos a cargar</param>
        private void CargaCatalogoSubregimen(Catalogos catalogosConfiguracion)
        {
            // Only a catalog freshly taken from the service (TemplateLoaded) is saved. A catalog
            // read from disk is shown without being written back.
            if (this.State == NavigationState.TemplateLoaded)
            {
                using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                {
                    repositorioLocal.GuardarCatalogoSubRegimen(this.parameters, catalogosConfiguracion);
                }
            }

            this.CargarDatoDiv(catalogosConfiguracion, "CATALOGO_SUBREGIMEN");
            this.ModificarTextoForma(TITULO);
        }
        private void CargaCatalogoArea(Catalogos catalogosConfiguracion)
        {
            // Same rule as for subregimens: the service copy is saved, and the disk copy is only
            // shown.
            if (this.State == NavigationState.TemplateLoaded)
            {
                using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                {
                    repositorioLocal.GuardarCatalogoArea(this.parameters, catalogosConfiguracion);
                }
            }

            this.CargarDatoDiv(catalogosConfiguracion, "CATALOGO_AREA");
            this.ModificarTextoForma(TITULO);
        }
        
        /// <summary>
        /// Cargar datos de declaración guardada en estatus de temporal.
        /// </summary>
        /// <param name="declarationData">Datos del formato base llenados con precarga y modificados por
        /// el contribuyente.</param>
        private void CargaDatosDeclaracion(string declarationData)
        {
            // Writes the saved declaration data through DECLARACION_TEMPORAL, restores the title
            // and starts watching the div.
            this.CargarDatoDiv(declarationData, "DECLARACION_TEMPORAL");
            this.ModificarTextoForma(TITULO);
            this.MonitorearAccion();
        }

        /// <summary>
        /// Cuando se haya lanzado la petición de que el cache a cargado algo hacer la ejecución de lo que se necesite.
        /// </summary>
        /// <param name="actionToDo"></param>
        internal void TimeHasChanged(string actionToDo)
        {
            // Called by BehaviorDivCheck with the text of the operations div. Both null and "-"
            // mean no pending action.
            if (actionToDo == null)
            {
                return;
            }

            if (actionToDo == "-")
            {
                return;
            }

            // The div is reset to "-" right after parsing, so the next tick sees no action and the
            // same operation is not handled twice. Errors in these two steps are outside the try
            // below and reach BehaviorDivCheck.
            Accion resultado = JsonConvert.DeserializeObject<Accion>(actionToDo);
            this.webBrowser.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]].InnerHtml = "-";

            try
              {
                  // Each operation name comes from the Operacion field of the JSON written into
                  // the div.
                  switch (resultado.Operacion)
                  {
                      //OPCION: nueva forma RESTART
                      case "OPNUEVAFORMA":
                          this.RedireccionaAutenticacionNovel();
                          break;
                      //OPCION: Cargar la declaración almacenada en local
                      case "OPCARGATEMP":
                          actionCheck.BehaviorDivStop();
                          State = NavigationState.LoadTemporalTemplate;
                          parameters = resultado.Parametros;
                          // idForma must have at least five '-'-separated parts. "a-b-c-d-e" gives
                          // rfc "a", regimen "b", ejercicio "c", tipodeclaracion "d" and
                          // tipocomplementaria "e", with periodo fixed at "0". Fewer parts throw
                          // IndexOutOfRangeException, which the catch only logs.
                          string[] idForma = parameters.idForma.Split('-');
                          parameters.rfc = idForma[0];
                          parameters.regimen = idForma[1];
                          parameters.ejercicio = idForma[2];
                          parameters.periodo = "0";
                          parameters.tipodeclaracion = idForma[3];
                          parameters.tipocomplementaria = idForma[4];
                          this.RedireccionaPaginaEngine("stepthree.html");
                          break;
                      //OPCION: Cargar la información que será descargada por el servicio.
                      case "OPDESCARGA":
                          parameters = resultado.Parametros;
                          // Fills contributor data with OrigenDeclaracion.vacio before the disk
                          // check; the returned string is not stored.
                          this.hostService.LlenarDatosContribuyente(this.tokenNovell, this.parameters, OrigenDeclaracion.vacio, string.Empty);
                          bool existeConfiguracionFisica;
                          using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                          {
                              existeConfiguracionFisica = repositorioLocal.VerificarConfiguracion(parameters);
                          }

                          // With a configuration already on disk, the page is told so and
                          // monitoring keeps running, so the answer is read from the div as
                          // OPDELETELOCALDEC.
                          if (existeConfiguracionFisica)
                          {
                              this.CargarDatoDiv("EXISTE_DECLARACION", "CONFIG_DECLARACION_EXISTENTE");
                              break;
                          }

                          actionCheck.BehaviorDivStop();
                          // The tipodeclaracion from the JSON decides which state stepthree.html
                          // will start from when it completes.
                          if (parameters.tipodeclaracion != ConfigurationManager.AppSettings["DECLARACION_COMPLEMENTARIA"])
                          {
                              State = NavigationState.LoadTemplate;
                          }
                          else
                          {
                              State = NavigationState.LoadComplementaryTemplate;
                          }

                          // Both paths that start a download set tipodocumento to the review
                          // document type before the template is requested.
                          parameters.tipodocumento = (int)TipoDocumento.RevisionDeclaracion;
                          this.RedireccionaPaginaEngine("stepthree.html");
                          break;
                      //OPCION: Confirmar la eliminación de la declaración local.
                      case "OPDELETELOCALDEC":
                          // Any answer other than "SI" leaves State and the page unchanged.
                          if (resultado.Parametros.respuesta.Equals("SI"))
                          {
                              // OPDELETELOCALDEC uses the parameters stored by the earlier
                              // OPDESCARGA. It assumes the page sends it only after OPDESCARGA has
                              // run, and takes the same load path.
                              parameters.tipodocumento = (int)TipoDocumento.RevisionDeclaracion;
                              // The same choice as in OPDESCARGA: LoadTemplate unless
                              // tipodeclaracion equals the complementary setting.
                              State = parameters.tipodeclaracion != ConfigurationManager.AppSettings["DECLARACION_COMPLEMENTARIA"] ? NavigationState.LoadTemplate : NavigationState.LoadComplementaryTemplate;
                              actionCheck.BehaviorDivStop();
                              this.RedireccionaPaginaEngine("stepthree.html");
                              this.CargarDatoDiv(OrigenDeclaracion.vacio, "DATOS_CONTRIBUYENTE");
                          }
                          break;
                      //OPCION: Continuar con la descarga del formato base.
                      case "OPCARGOPLT":
                          // The state left by the template load decides the next phase: the
                          // subregimen catalog for a new template, the current declaration for a
                          // complementary one, and the saved data for a local declaration.
                          if (State == NavigationState.TemplateLoaded)
                          {
                              //Carga los datos de la configuración fiscal existente.
                              ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.CARGA_CATALOGO_SUBREGIMEN);
                          }
                          else if (State == NavigationState.LoadComplementaryTemplate)
                          {
                              //Carga la información de la declaración vigente.
                              ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.CARGA_DECLARACION_VIGENTE);
                          }
                          else 
                          {
                              //Carga la declaración seleccionada de la lista de locales.
                              ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.CARGA_DECLARACION_LOCAL);
                          }

                          break;
                      //OPCION: Carga los catálogos de subregimenes y fiscales.
                      case "OPCARGADECLARACION":
                          // On the local path (not TemplateLoaded), the catalog chain starts here;
                          // a new template starts it from OPCARGOPLT.
                          if (this.State != NavigationState.TemplateLoaded)
                          {
                              ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.CARGA_CATALOGO_SUBREGIMEN);
                          }

                          break;
                      // Subregimens are done, so the geographic-area catalog is queued next.
                      case "OPCARGASUBREGIMENES":
                          ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.CARGA_CATALOGO_AREA);
                          break;
                      case "OPCARGAAREASGEOGRAFICAS":
                          // Only the two download states queue a preload; other states ignore the
                          // operation.
                          if (this.State == NavigationState.TemplateLoaded)
                          {

                              ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.PRECARGA_NUEVA);

                          }
                          else if (this.State == NavigationState.LoadComplementaryTemplate)
                          {
                              ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadProc), FaseMotor.PRECARGA_COMPLEMENTARIA);
                          }

                          break;

                      //OPCION: guarda la declaración temporal.
                      case "OPGUARDATEMP":
                          using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                          {
                              // Saves straight from the browser, so the content depends on the
                              // document shown at this moment.
                              repositorioLocal.GuardarDeclaracionDisco(this.webBrowser, parameters);
                          }
                          break;
                      // A null respuesta saves the declaration and opens the review. Any respuesta
                      // sends it, and "SI" also opens the signing dialog first.
                      case "OPENVIADOSF":
                          //guardar la forma sin cifrar
                          if (resultado.Parametros.respuesta == null)
                          {
                              if (this.datosRevision == null)
                              {
                                  this.datosRevision = new DatosRevisionDeclaracion();
                              }

                              // The declaration HTML is copied from the DIV_DECLARACION element
                              // into hostService.DECLARACION, which the working sheet, signing and
                              // sending all use.
                              this.hostService.DECLARACION = this.webBrowser.Document.Body.Children[ConfigurationManager.AppSettings["DIV_DECLARACION"]].InnerHtml;
                              using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                              {
                                  repositorioLocal.GuardarDeclaracionDisco(hostService.DECLARACION, parameters);
                                  this.datosRevision.Titulo = repositorioLocal.ObtenerTituloRevision(parameters, this.webBrowser.Document.Body.Children);
                              }

                              this.State = NavigationState.CheckDeclaration;
                              this.actionCheck.BehaviorDivStop();

                              if (resultado.Parametros.monto != null)
                              {
                                  // monto is stored Base64-encoded; the HOJA_TRABAJO branch of
                                  // CargarDatoDiv passes it on in that form.
                                  parameters.monto = Base64Converter.EncodeBase64(resultado.Parametros.monto);
                              }

                              // stepFour.html completes in the CheckDeclaration state, which
                              // starts REVISION_DECLARACION on the worker.
                              this.RedireccionaPaginaEngine("stepFour.html");
                              break;
                          }

                          try
                          {
                              if (this.hayConexion && InternetConnectionCheck.IsConnectedToInternet())
                              {
                                  using (FrmAutenticacion frmAuthentication = new FrmAutenticacion())
                                  {
                                      // Shown modally with this form as owner; the token check
                                      // below runs only after the dialog closes.
                                      frmAuthentication.ShowDialog(this);
                                  }

                                  // Sending goes ahead only when the service accepts the
                                  // contributor's rfc with the current tokenNovell.
                                  if (this.hostService.ValidarDatosContribuyenteToken(this.hostService.DatosContribuyente.rfc, this.tokenNovell))
                                  {
                                      this.hostService.LlenarDatosPresentacion();

                                      if (resultado.Parametros.respuesta == "SI")
                                      {
                                          using (FrmFirma frmFirma = new FrmFirma())
                                          {
                                              frmFirma.RFCFirma = this.hostService.DatosContribuyente.rfc;
                                              frmFirma.UrlFirma = "signmodal.html";
                                              // Modal as well, so EnviarDeclaracion runs only
                                              // after the signing dialog closes.
                                              frmFirma.ShowDialog(this);
                                          }
                                      }

                                      this.EnviarDeclaracion();
                                  }
                                  else
                                  {
                                      this.mensaje = "El usuario autenticado no coincide con el de la declaración";
                                      this.MostrarMensaje("authentication");
                                  }
                              }
                              else
                              {
                                  // ENVIAR_DECLARACION saves the declaration and returns to
                                  // stepFour.html if the page cannot show the message.
                                  this.MostrarMensajeConexion("ENVIAR_DECLARACION");
                              }

                              break;
                          }

                          catch (Exception ex)
                          {
                              this.mensaje = "Hubo un error al enviar la declaración";
                              // The authentication origin shares the ENVIAR_DECLARACION recovery:
                              // save to disk and go back to the review page.
                              this.MostrarMensaje("authentication");
                              Logger.RegistrarError(ex, this.mensaje);
                              break;
                          }
                          
                      // Both operations end the session. The logout page completing in the
                      // SessionClosed state runs LogOut, and setting cierraForm lets a later close
                      // proceed without delay.
                      case "OPHOME":
                      case "OPCERRARS":
                          State = NavigationState.SessionClosed;
                          this.actionCheck.BehaviorDivStop();
                          this.webBrowser.Navigate(ConfigurationManager.AppSettings["LOGOUT_NOVELL"]);
                          this.cierraForm = true;
                          break;
                      case "OPINFOCONCAR":
                          // Only the normal catalog page loads the configuration catalogs;
                          // LoadCatalogsPhysics ignores this operation.
                          if (this.State == NavigationState.LoadCatalogs)
                          {
                              //Carga la configuración de catalogos para cargar manualmente en otro momento
                              ThreadPool.QueueUserWorkItem(new WaitCallback(this.ThreadProc), FaseMotor.CARGA_CATALOGOS_CONFIGURACION);
                          }

                          break;



                      case "OPCARGODECLARACION":
                          // Uses the preload reply still held in mensajeUsuario. After
                          // CargaDatosPrecarga has cleared it, State is PreLoadComplete and this
                          // branch is skipped. A null mensajeUsuario here throws, and the catch
                          // only logs it.
                          if (State != NavigationState.PreLoadComplete)
                          {
                              motorProxy.CargarPrecargaHTML(this.webBrowser.Document.Body.Children, this.mensajeUsuario.Mensaje);
                              State = NavigationState.PreLoadComplete;
                              mensajeUsuario = null;
                          }
                          break;
                      //OPCION: Editar la información de la declaración temporal.
                      case "OPEDITARS":
                          this.actionCheck.BehaviorDivStop();
                          State = NavigationState.LoadTemporalTemplate;
                          this.RedireccionaPaginaEngine("stepthree.html");
                          break;
                      case "OPREVISIONDECLARACION":
                          // The review needs the network because REVISION_DECLARACION downloads
                          // the working sheet.
                          if (this.hayConexion && InternetConnectionCheck.IsConnectedToInternet())
                          {
                              this.actionCheck.BehaviorDivStop();
                              this.State = NavigationState.CheckDeclaration;
                              this.RedireccionaPaginaEngine("stepFour.html");
                          }
                          else
                          {
                              this.MostrarMensajeConexion("HOJA_TRABAJO");
                              break;
                          }
                          break;
                      case "OPDELETEITEM":
                          this.actionCheck.BehaviorDivStop();


                          // After deleting, both lists are re-read from disk and written straight
                          // into the page, since this handler already runs on the UI thread.
                          using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                          {
                              repositorioLocal.EliminarDeclaracion(resultado.Parametros.idForma, string.Empty);

                              this.webBrowser.Document.Body.Children[ConfigurationManager.AppSettings["DIV_DECLARACIONES"]].InnerHtml = repositorioLocal.ConsultarDeclaraciones();
                              this.webBrowser.Document.Body.Children[ConfigurationManager.AppSettings["DIV_RFC"]].InnerHtml = repositorioLocal.ConsultarContribuyentes();
                          }
                          
                          // Monitoring was stopped above, so it restarts here on the same page.
                          State = NavigationState.Logged;
                          
                          this.MonitorearAccion();
                          break;
                      case "OPERALERTERROR":
                          this.actionCheck.BehaviorDivStop();
                          // Carries the origin of the message shown earlier by MostrarMensaje, so
                          // the recovery matches the failure.
                          this.EjecutarAccionError(resultado.Parametros.origen);
                          break;
                }
              }
              catch (Exception ex)
              {
                  // Errors are only logged here; the page gets no message and monitoring continues
                  // unchanged.
                  Logger.RegistrarError(ex, string.Empty);
              }
        }

        /// <summary>
        /// EventHandler del timer de detención de páginas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerClose_Tick(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)sender).Dispose();
            // Set before Close so frmPrincipal_FormClosing lets this close through.
            cierraForm = true;
            Close();            
        }

        #region Procedimientos de monitoreo de div oculto.
        /// <summary>
        /// Iniciar a monitorear div oculto, div valor de cookie.
        /// </summary>
        private void MonitorearAccion()
        {
            //Invoca el cache del browser
            if (this.InvokeRequired)
            {

                // Invoke marshals the call onto the UI thread, and worker callers wait until the
                // new monitor exists.
                this.Invoke(new DelegadoThreadsProcesamiento(this.MonitorearAccion));
                return;
            }

            // Each call stops the previous monitor and replaces it with a new BehaviorDivCheck.
            if (this.actionCheck != null)
            {
                // Stops the previous monitor first, so at most one BehaviorDivCheck created here
                // is active.
                this.actionCheck.BehaviorDivStop();
            }
            this.actionCheck = new BehaviorDivCheck();
            // The div is looked up in the current document by the DIV_OPERACIONES setting, so a
            // page must be loaded.
            this.actionCheck.HtmlElementToCheck = this.webBrowser.Document.Body.Children[ConfigurationManager.AppSettings["DIV_OPERACIONES"]];

            this.actionCheck.TheTimeChanged += new BehaviorDivCheck.TimerTickHandler(this.TimeHasChanged);
        }

        /// <summary>
        /// Eliminar la información en memoria de autenticación.
        /// </summary>
        private void LogOut()
        {
            // Logged makes the next steponeClient.html completion start CARGA_PANTALLA_INICIO on
            // the worker.
            State = NavigationState.Logged;

            // Clears the session data held here and in hostService, so the next declaration starts
            // from fresh parameters and contributor data.
            TokenNovell = string.Empty;
            parameters = null;
            hostService.DatosContribuyente = null;
            hostService.Configuracion = null;
            datosRevision = null;
                       
            this.RedireccionaPaginaEngine("steponeClient.html");
        }

        #endregion

        /// <summary>
        /// Capturar el evento de cuando se comienza a ejecutar la navegación de la url.
        /// </summary>
        /// <param name="sender">Contenedor de evento</param>
        /// <param name="e">Objeto del evento para el navegador.</param>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            WebBrowser navegador = (WebBrowser)sender;

            // The title stays "Cargando..." until webBrowser_DocumentCompleted restores TITULO.
            this.Text = "Cargando...";

            if (this.State == NavigationState.UnLogged)
            {
                InterceptarToken(navegador);
            }
        }

        /// <summary>
        /// Redireccionar a la página del motor.
        /// </summary>
        /// <param name="pagina"></param>
        private void RedireccionaPaginaEngine(string pagina)
        {
            Uri uri = null;

            // The DIRECTORIO_MOTOR setting is a format string with {0} for the startup folder and
            // {1} for the page. If the result is not a valid Uri, nothing happens. Loading
            // completes later, so webBrowser_DocumentCompleted sees the State the caller sets in
            // the same handler, before or after this call.
            if (Uri.TryCreate(string.Format(ConfigurationManager.AppSettings["DIRECTORIO_MOTOR"], Application.StartupPath, pagina), UriKind.RelativeOrAbsolute, out uri))
            {
                this.webBrowser.Url = uri;
            }
        }
        
        /// <summary>
        /// Obtener los datos del contribuyente: ServicioLocal o ConfiguraciónFísica
        /// </summary>
        /// <param name="origenDeclaracion">Origen de la plantilla declaración</param>
        private void AsignarDatosContribuyente(OrigenDeclaracion origenDeclaracion)
        {
            // Writes directly to the DIV_INFO_CONTRIBUYENTE element without Invoke, so it must run
            // on the UI thread.
            string datosContribuyente = this.hostService.LlenarDatosContribuyente(this.tokenNovell, this.parameters, origenDeclaracion, string.Empty);
            this.webBrowser.Document.Body.Children[ConfigurationManager.AppSettings["DIV_INFO_CONTRIBUYENTE"]].InnerHtml = datosContribuyente;
        }

        /// <summary>
        /// Inicializar la información de la aplicación.
        /// </summary>
        private void InicializaAplicacion()
        {
            // Resets to UnLogged, the only state in which the navigation handlers try to capture a
            // token.
            this.tokenNovell = string.Empty;
            State = NavigationState.UnLogged;
            
            //Inicializar los parámetros (colocar en null)
            this.parameters = null;

            //Inicializar el mensaje de usuario
            mensajeUsuario = null;
        }

        /// <summary>
        /// Verificar el mensaje de usuario para obtener detener el proceso o continuar normalmente.
        /// </summary>
        /// <param name="mensaje">Mensaje procesado</param>
        /// <param name="respuesta">Respuesta proveniente de la capa de servicio</param>
        private void ObtenerRespuestaMensaje(MensajeUsuario mensaje, out string respuesta)
        {
            // A null message leaves an empty result and no exception. A non-null one always fills
            // respuesta before the code check, so the caller receives the text even when this
            // throws.
            respuesta = string.Empty;
            if (mensaje != null)
            {
                respuesta = mensaje.Mensaje;
                if (!mensaje.Codigo.Equals("1"))
                {
                    throw new Exception(mensaje.Mensaje);
                }
            }
        }

        /// <summary>
        /// Guardar la declaración de disco y después firmarla.
        /// </summary>
        public void FirmarDeclaracion(string clave, byte[] cer, byte[] key, string password)
        {
            // The unsigned declaration is saved to disk first. DECLARACION is then replaced by the
            // signed text returned by the service.
            using (RepositorioLocal repositorioLocal = new RepositorioLocal())
            {
                repositorioLocal.GuardarDeclaracionDisco(hostService.DECLARACION, parameters);
            }

            hostService.DECLARACION = hostService.FirmarDeclaracion(clave, cer, key, password, hostService.DECLARACION);
        }

        /// <summary>
        /// Envía la declaración al portal de declaraciones.
        /// </summary>
        private void EnviarDeclaracion()
        {
            string urlReceipt;
            using (RepositorioLocal repositorioLocal = new RepositorioLocal())
            {
                // Sends with tokenNovell, saves the sent declaration and asks the repository for
                // the receipt result, all before checking the code.
                urlReceipt = hostService.EnviarDeclaracion(tokenNovell);
                repositorioLocal.GuardarDeclaracionDisco(hostService.DECLARACION, parameters);
                this.mensajeUsuario = repositorioLocal.PresentarAcuse(urlReceipt, parameters);
            }

            // Code "1": the receipt is shown, the local declaration is deleted with the receipt's
            // temporary PDF path, and the session ends.
            if (this.mensajeUsuario.Codigo == "1")
            {
                using (FrmAcuse frmAcuse = new FrmAcuse())
                {
                    frmAcuse.UrlPdfTemporal = this.mensajeUsuario.Mensaje;
                    frmAcuse.UrlAcuse = "acuse.html";
                    frmAcuse.State = NavigationState.ViewReceipt;
                    frmAcuse.ShowDialog(this);

                    // The path read back from the receipt form replaces the address returned by
                    // the send, and is the one passed to EliminarDeclaracion.
                    urlReceipt = frmAcuse.UriPdfTemporal.LocalPath;
                }

                //Eliminar la declaración local.
                using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                {
                    repositorioLocal.EliminarDeclaracion(this.parameters.idForma, urlReceipt);
                }

                //Cerrar la sesión de la aplicación.
                this.LogOut();
            }
            else if (this.mensajeUsuario.Codigo.Equals("4"))
            {
                this.mensaje = this.mensajeUsuario.Mensaje;
                this.MostrarMensaje("RECARGA_PLANTILLAS");

                using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                {
                    repositorioLocal.EliminarPlantillas(this.parameters);
                }
            }
            else
            {
                this.mensaje = this.mensajeUsuario.Mensaje;
                this.MostrarMensaje("ENVIAR_DECLARACION");
            }
            
            // Cleared on every branch so OPCARGODECLARACION cannot reuse a send reply.
            this.mensajeUsuario = null;
        }

        /// <summary>
        /// Redirecciona a la página de autenticación de novell.
        /// </summary>
        private void RedireccionaAutenticacionNovel()
        {
            // Requires the network flag and an Internet check; otherwise NUEVA_FORMA is shown,
            // which ends in LogOut.
            if (hayConexion && InternetConnectionCheck.IsConnectedToInternet())
            {
                this.State = NavigationState.UnLogged;
                if (this.actionCheck != null)
                {
                    this.actionCheck.BehaviorDivStop();
                }
                this.tokenNovell = String.Empty;
                // Opening the authentication page in the UnLogged state makes the navigation
                // handlers look for the token.
                webBrowser.Navigate(Utilerias.ObtenerUrlAutenticacion());
            }
            else
            {
                MostrarMensajeConexion("NUEVA_FORMA");
            }
        }

        private void RedireccionaConfiguracionFisica()
        {
            // Uses the catalog state for this page, which webBrowser_DocumentCompleted handles
            // like LoadCatalogs.
            actionCheck.BehaviorDivStop();
            State = NavigationState.LoadCatalogsPhysics;
            this.RedireccionaPaginaEngine("steptwoSub.html");
        }

        /// <summary>
        /// Crear el archivo temporal del la hoja de trabajo y cargarlo en la página
        /// </summary>
        /// <param name="contenidoHoja">Contenido en base64 del archivo</param>
        private void AbrirHojaTrabajo(byte[] contenidoHoja)
        {
            try
            {
                string urlTemporalPdf = string.Empty;
                using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                {
                    // The repository writes the bytes to a temporary file and returns its path.
                    urlTemporalPdf = repositorioLocal.GuardarHojaTrabajo(this.parameters, contenidoHoja);
                }

                // datosRevision must exist here; it is created by the first OPENVIADOSF step and
                // cleared by LogOut.
                this.datosRevision.Url = urlTemporalPdf;
                this.CargarDatoDiv(null, "HOJA_TRABAJO");
                this.MonitorearAccion();

            }
            catch (Exception ex)
            {
                this.mensaje = "Hubo un error al abrir la revisión, intente de nuevo";
                Logger.RegistrarError(ex, "");
                this.MostrarMensaje("HOJA_TRABAJO");
            }

        }

        /// <summary>
        /// Mostrar el mensaje de falta de conexión a Internet.
        /// </summary>
        /// <param name="origen">Origen del mensaje</param>
        private void MostrarMensajeConexion(string origen)
        {
            // Sets the shared text and reuses MostrarMensaje, so the origin still picks the
            // recovery.
            this.mensaje = "No hay conexión disponible para realizar esta operación \n Verifique su conexión a Internet";
            MostrarMensaje(origen);
        }

        /// <summary>
        /// Redireccionar a la aplicación dependiendo del estado en el que se encuentre.
        /// </summary>
        private void EjecutarAccionError(string origen)
        {
            // Maps a message origin to the page to return to. The two step-page names and unknown
            // origins do nothing.
            switch (origen)
            {
                case "steponeClient.html":
                case "steptwo.html":
                    break;
                case "HOJA_TRABAJO":
                    // A failed review returns to editing the saved declaration on stepthree.html.
                    this.actionCheck.BehaviorDivStop();
                    RedireccionaPaginaEngine("stepthree.html");
                    State = NavigationState.LoadTemporalTemplate;

                    break;
                case "RECARGA_PLANTILLAS":
                    RedireccionaPaginaEngine("stepthree.html");
                    State = NavigationState.ReLoadTemplate;
                    this.actionCheck.BehaviorDivStop();
                    break;
                case "authentication":
                case "ENVIAR_DECLARACION":
                    // The current DECLARACION is saved first, so nothing entered is lost when the
                    // review page reopens.
                    using (RepositorioLocal repositorioLocal = new RepositorioLocal())
                    {
                        repositorioLocal.GuardarDeclaracionDisco(hostService.DECLARACION, parameters);
                    }
                    State = NavigationState.CheckDeclaration;
                    this.actionCheck.BehaviorDivStop();
                    RedireccionaPaginaEngine("stepFour.html");
                    break;
                // Template and preload failures return to the catalog page, which starts
                // CARGA_CATALOGOS_CONFIGURACION again.
                case "CARGA_PLANTILLAS":
                case "PRECARGA":
                    State = NavigationState.LoadCatalogs;
                    RedireccionaPaginaEngine("steptwo.html");
                    break;
                case "NUEVA_FORMA":
                case "CARGA_LOCAL":
                case "CATALOGOS":
                    LogOut();
                    break;
            }
        }

        /// <summary>
        /// Interceptar el token que viene en la página segun un estado de Novell.
        /// </summary>
        /// <param name="navegador"></param>
        private void InterceptarToken(WebBrowser navegador)
        {
            // Each check guards the next access: document, forms collection, at least one form,
            // and both wa and wresult inside the first form. Pages without those fields leave
            // State unchanged.
            if (navegador.Document != null)
            {
                if (navegador.Document.Forms != null)
                {
                    if (navegador.Document.Forms.Count > 0)
                    {
                        if (navegador.Document.Forms[0].Children["wa"] != null &&
                            navegador.Document.Forms[0].Children["wresult"] != null)
                        {
                            // The token is the value attribute of the wresult field.
                            tokenNovell = navegador.Document.Forms[0].Children["wresult"].GetAttribute("value");

                            if (!string.IsNullOrEmpty(tokenNovell))
                            {
                                // A value containing "Authentication Failed" or an empty value
                                // ends in LogOut. Any other value opens the session and navigates
                                // to the LOGOUT_NOVELL address, whose completion leads to
                                // steptwo.html.
                                if (!tokenNovell.Contains("Authentication Failed"))
                                {
                                    this.State = NavigationState.SessionOpen;
                                    this.webBrowser.Navigate(ConfigurationManager.AppSettings["LOGOUT_NOVELL"]);
                                }
                                else
                                {
                                    this.LogOut();
                                }
                            }
                            else
                            {
                                LogOut();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Diseñador
        /// <summary>
        /// Liberar los recursos utilizados.
        /// </summary>
        /// <param name="disposing">true si se deben liberar los recursos administrados.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed resources, including motorProxy, are released only when called with
            // disposing true.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                if (motorProxy != null)
                {
                    motorProxy.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser fills the whole form. DocumentCompleted and Navigating are attached here,
        /// and the form starts maximized with the wait cursor.
        /// </summary>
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
            this.webBrowser.Size = new System.Drawing.Size(835, 499);
            this.webBrowser.TabIndex = 1;
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            // 
            // frmPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(835, 499);
            this.Controls.Add(this.webBrowser);
            this.Name = "frmPrincipal";
            this.ShowIcon = false;
            this.Text = TITULO;
            this.UseWaitCursor = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPrincipal_FormClosing);
            this.ResumeLayout(false);
        }
        #endregion

        #region "Delegados"
        /// <summary>
        /// Signature used by CargarDatoDiv to marshal itself through Invoke.
        /// </summary>
        private delegate void DelegadoDiv(object datos, string origen);

        /// <summary>
        /// Matches the signature of AsignarDatosContribuyente.
        /// </summary>
        private delegate void DelegadoInfoContribuyente(OrigenDeclaracion origen);


        /// <summary>
        /// Shared by ModificarTextoForma and MostrarMensaje, since both take a single string.
        /// </summary>
        private delegate void DelegadoMensaje(string origen);

        /// <summary>
        /// Used by MonitorearAccion, which takes no arguments.
        /// </summary>
        private delegate void DelegadoThreadsProcesamiento();
        #endregion

    }
}
