using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace HostClientWindows.Tools
{
    /// <summary>
    /// Clase que maneja métodos útiles para el proyecto.
    /// </summary>
    sealed class Utilerias
    {
        /// <summary>
        /// Verifica si un archivo está bloqueado o no puede abrirse de forma exclusiva.
        /// </summary>
        /// <param name="fileName">Nombre del archivo</param>
        /// <returns>TRUE si el archivo no puede abrirse de forma exclusiva, FALSE en caso contrario.</returns>
        public static bool IsFileLocked(string fileName)
        {
            // Only IOException counts as locked; a missing file raises FileNotFoundException, an
            // IOException, so it also returns true, while access-denied errors propagate.
            try
            {
                FileInfo file = new System.IO.FileInfo(fileName);
                // FileShare.None fails if any other handle is open, even read-only; the stream is
                // closed at once, so the check never holds the file.
                using (file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static string ObtenerUrlAutenticacion()
        {
            string novellNamespace = System.Configuration.ConfigurationManager.AppSettings["NOVELL_NAMESPACE"];
            string novellFed = System.Configuration.ConfigurationManager.AppSettings["NOVELL_FED"];
            string url = System.Configuration.ConfigurationManager.AppSettings["NOVELL_URL"];
            // NOVELL_URL must contain placeholders {0} for the namespace and {1} for the query
            // string; the query embeds NOVELL_FED twice, as realm and reply host.
            return string.Format(url, novellNamespace, String.Format("?wa=wsignin1.0&wtrealm=https%3a%2f%2f{0}%2f&wctx=rm%3d0%26id%3dpassive%26ru%3d%252f&wct=2013-12-27T23%3a39%3a56Z&wreply=https%3a%2f%2f{1}", novellFed, novellFed));
        }

        public static string FormatoFecha(string fecha, string formato)
        {
            string fechaFormateada = string.Empty;
            // A null fecha throws here; blank or whitespace input yields an empty string instead
            // of a parse error.
            if (fecha.Trim() != string.Empty)
            {
                // Parsing uses the current thread culture, but output uses es-MX, so month names
                // come out in Spanish and then upper-cased.
                fechaFormateada = DateTime.Parse(fecha).ToString(formato, CultureInfo.GetCultureInfo("es-MX")).ToUpper();
            }
            return fechaFormateada;
        }
    }
}
