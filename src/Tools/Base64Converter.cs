using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace HostClientWindows.Tools
{
    /// <summary>
    /// Base64 of UTF-8 text, and the XML encryption of the drafts kept on disk: the declaracion
    /// element is encrypted under a session key that the RSA key of container XML_ENC_RSA_KEY wraps.
    /// </summary>
    internal static class Base64Converter
    {
        private const string CONTENEDOR_LLAVE = "XML_ENC_RSA_KEY";
        private const string NOMBRE_LLAVE = "rsaKey";

        static Base64Converter()
        {
            // Mono's CryptoConfig maps no XML encryption URI, so DecryptDocument could not create
            // the session algorithm; it is named here.
            CryptoConfig.AddAlgorithm(typeof(RijndaelManaged), EncryptedXml.XmlEncAES256Url);
        }

        public static string EncodeBase64(string texto)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(texto));
        }

        public static string DecodeBase64(string texto)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(texto));
        }

        /// <summary>
        /// Replaces the declaracion element of the document with its EncryptedData.
        /// </summary>
        public static void CodeXMLFile(XmlDocument documento)
        {
            XmlElement elemento = (XmlElement)documento.GetElementsByTagName("declaracion")[0];
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = CONTENEDOR_LLAVE }))
            using (RijndaelManaged llaveSesion = new RijndaelManaged { KeySize = 256 })
            {
                EncryptedKey llaveCifrada = new EncryptedKey
                {
                    CipherData = new CipherData(EncryptedXml.EncryptKey(llaveSesion.Key, rsa, false)),
                    EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url)
                };
                llaveCifrada.KeyInfo.AddClause(new KeyInfoName(NOMBRE_LLAVE));

                EncryptedData datosCifrados = new EncryptedData
                {
                    Type = EncryptedXml.XmlEncElementUrl,
                    EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url),
                    CipherData = new CipherData(new EncryptedXml().EncryptData(elemento, llaveSesion, false))
                };
                datosCifrados.KeyInfo.AddClause(new KeyInfoEncryptedKey(llaveCifrada));
                EncryptedXml.ReplaceElement(elemento, datosCifrados, false);
            }
        }

        /// <summary>
        /// Decrypts every EncryptedData of the document with the RSA key mapped to keyName.
        /// </summary>
        public static void Decrypt(XmlDocument documento, RSA rsa, string keyName)
        {
            EncryptedXml xmlCifrado = new EncryptedXml(documento);
            xmlCifrado.AddKeyNameMapping(keyName, rsa);
            xmlCifrado.DecryptDocument();
        }
    }
}
