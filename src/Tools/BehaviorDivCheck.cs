using System;
using System.Configuration;
using System.Windows.Forms;

namespace HostClientWindows.Tools
{
    /// <summary>
    /// Clase para monitoriar el mensaje predeterminado del div.
    /// </summary>
    internal sealed class BehaviorDivCheck
    {
        #region Variables
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread, where the HtmlElement can be read.
        /// </summary>
        private Timer timer;
        private HtmlElement htmlElementToCheck;
        private string actionToDo;
        #endregion variables

        #region Eventos Delegados
        /// <summary>
        /// El delegado del evento del mensaje del div.
        /// </summary>
        /// <param name="action">El mensaje</param>
        public delegate void TimerTickHandler(string action);

        // Declarar el evento, que está utilizando el delegado TimerTickHandler.
        /// <summary>
        /// El evento que es informado si el mensaje del div cambio.
        /// </summary>
        public event TimerTickHandler TheTimeChanged;

        #endregion Eventos Delegados

        #region Accesadores
        /// <summary>
        /// Accesador del mensaje predeterminado a monitoriar.
        /// </summary>
        public string ActionToDo
        {
            get { return actionToDo; }
            // Raises TheTimeChanged on every assignment, even when the text equals the previous
            // value. Each tick therefore reports the current content, and listeners must compare
            // values themselves to detect a change.
            set
            {
                actionToDo = value;
                OnTheTimeChanged(actionToDo);
            }
        }

        /// <summary>
        /// Accesador al elemento del div.
        /// </summary>
        public HtmlElement HtmlElementToCheck
        {
            get { return htmlElementToCheck; }
            set { htmlElementToCheck = value; }
        }
        #endregion Accesadores

        #region Constructor
        /// <summary>
        /// Constructor!
        /// </summary>
        public BehaviorDivCheck()
        {
            timer = new Timer();
            timer.Tick += new EventHandler(Timer_Tick);
            // Interval in milliseconds from configuration; a missing key converts to 0, which the
            // timer rejects with an exception.
            timer.Interval = Convert.ToInt32(ConfigurationManager.AppSettings["TIEMPO_VERIFICA_ACCION"]);
            // The timer runs from construction on, so HtmlElementToCheck must be set before the
            // first tick or Timer_Tick meets a null element.
            timer.Start();
        }
        #endregion Constructor

        /// <summary>
        /// Permite detener el tiemer.
        /// </summary>
        public void BehaviorDivStop()
        {
            timer.Stop();
        }

        /// <summary>
        /// Monitorea el mensaje predeterminado.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            ActionToDo = HtmlElementToCheck.InnerHtml;
        }

        /// <summary>
        /// Verifica si el mensaje predeterminado ha cambiado.
        /// </summary>
        /// <param name="action">El mensaje predeterminado.</param>
        internal void OnTheTimeChanged(string action)
        {
            // Null when nothing has subscribed.
            if (TheTimeChanged != null)
                TheTimeChanged(action);

        }
    }
}
