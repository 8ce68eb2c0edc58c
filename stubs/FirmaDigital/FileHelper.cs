// Stand-in for the signing library FirmaDigital (not served by any registry): picks the key or
// certificate file and reads it.
using System.IO;
using System.Windows.Forms;

namespace FirmaDigital.Seguridad
{
    public class FileHelper
    {
        public enum FileFilter
        {
            KeyFile,
            CertFile
        }

        /// <summary>
        /// The chosen file's name, as the page shows it.
        /// </summary>
        public string FileName { get; private set; }

        public byte[] bytesFile { get; private set; }

        /// <summary>
        /// Shows the open-file dialog for *.key or *.cer; true when a file was chosen and read.
        /// </summary>
        public bool GetFile(FileFilter filter)
        {
            using (OpenFileDialog dialogo = new OpenFileDialog())
            {
                dialogo.Filter = filter == FileFilter.KeyFile ? "Llave privada (*.key)|*.key" : "Certificado (*.cer)|*.cer";
                if (dialogo.ShowDialog() != DialogResult.OK)
                    return false;
                FileName = Path.GetFileName(dialogo.FileName);
                bytesFile = File.ReadAllBytes(dialogo.FileName);
                return true;
            }
        }
    }
}
