/*
 * Writes one entry per call: the local time in the sortable "s" format, the message, a line break,
 * then the exception's text and another line break.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace HostClientWindows.Tools
{
    /// <summary>
    /// Appends errors to Data/Errores.log, beside the program's local files.
    /// </summary>
    internal static class Logger
    {
        private static readonly object bloqueo = new object();

        public static void RegistrarError(Exception ex, string mensaje)
        {
            string carpeta = string.Concat(Application.StartupPath, "/Data");
            // Writers in this process take turns here, so concurrent entries never interleave.
            lock (bloqueo)
            {
                Directory.CreateDirectory(carpeta);
                File.AppendAllText(string.Concat(carpeta, "/Errores.log"), string.Format("{0:s} {1}{2}{3}{2}", DateTime.Now, mensaje, Environment.NewLine, ex));
            }
        }
    }
}
