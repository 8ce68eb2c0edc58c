/*
 * Starts the Windows Forms application on its single-threaded apartment thread and runs the
 * message loop with frmPrincipal as the main window.
 */
using System;
using System.Windows.Forms;
using HostClientWindows.Certificados;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel;
using System.IdentityModel.Tokens;
using HostClientWindows.Services;
using HostClientWindows.Tools;
using HostClientWindows.Modelo;
using HostClientWindows.Constantes;

namespace HostClientWindows
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or Windows Forms throws.
            Application.SetCompatibleTextRenderingDefault(false);
            // Blocks until that form closes, so Main returns only then.
            Application.Run(new frmPrincipal());
        }
    }
}
