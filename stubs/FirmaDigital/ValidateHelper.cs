// Stand-in for the signing library FirmaDigital (not served by any registry): checks a
// certificate and its PKCS#8 encrypted key, and signs the original string of a return.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace FirmaDigital.Seguridad
{
    public class ValidateHelper
    {
        /// <summary>
        /// Base64 of the signer's certificate.
        /// </summary>
        public string CadenaCertificado { get; set; }

        /// <summary>
        /// True when the certificate's subject unique identifier ("RFC / ...") names the RFC.
        /// </summary>
        public bool ValidaRFC(byte[] cer, string rfc)
        {
            X509Certificate certificado = new X509CertificateParser().ReadCertificate(cer);
            return certificado.SubjectDN.GetValueList(X509Name.UniqueIdentifier)
                .Any(valor => valor.Split('/')[0].Trim().Equals(rfc, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the key opens with the password and is the private key of the certificate.
        /// </summary>
        public bool ValidaLlave(string password, byte[] key, byte[] cer)
        {
            RsaKeyParameters llave;
            try
            {
                llave = (RsaKeyParameters)AbrirLlave(key, password);
            }
            catch (Exception)
            {
                return false;
            }
            RsaKeyParameters publica = (RsaKeyParameters)new X509CertificateParser().ReadCertificate(cer).GetPublicKey();
            return llave.Modulus.Equals(publica.Modulus);
        }

        /// <summary>
        /// Applies the transform to the return, giving the original string, and returns the Base64
        /// SHA-256 RSA signature of that string made with the key.
        /// </summary>
        public string GeneraCadenaSegura(string clave, byte[] key, string password, Stream xslt, XDocument declaracion, out string cadenaOriginal)
        {
            XslCompiledTransform transformacion = new XslCompiledTransform();
            using (XmlReader lector = XmlReader.Create(xslt))
            {
                transformacion.Load(lector);
            }
            using (StringWriter escritor = new StringWriter())
            {
                transformacion.Transform(declaracion.CreateReader(), null, escritor);
                cadenaOriginal = escritor.ToString();
            }
            ISigner firmador = SignerUtilities.GetSigner("SHA256WITHRSA");
            firmador.Init(true, AbrirLlave(key, password));
            byte[] datos = Encoding.UTF8.GetBytes(cadenaOriginal);
            firmador.BlockUpdate(datos, 0, datos.Length);
            return Convert.ToBase64String(firmador.GenerateSignature());
        }

        private static AsymmetricKeyParameter AbrirLlave(byte[] key, string password)
        {
            return PrivateKeyFactory.DecryptKey(password.ToCharArray(), key);
        }
    }
}
