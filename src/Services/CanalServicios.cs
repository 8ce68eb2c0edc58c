using System;
using System.IO;
using System.Net;
using System.Text;
using System.Globalization;
using System.Web;
using Microsoft.IdentityModel.Tokens.Saml2;
using Microsoft.IdentityModel.Tokens.Saml11;
using System.Xml;
using HostClientWindows.Modelo;
using System.Threading;
using System.Configuration;
using System.Reflection;
using HostClientWindows.Certificados;
using HostClientWindows.Tools;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using HostClientWindows.Constantes;

namespace HostClientWindows.Services
{
    /// <summary>
    /// Esta clase permite enviar invocar a forma asincrona los recuros del servicio rest.service.
    /// </summary>
    internal sealed class CanalServicios : IDisposable
    {
        #region Variables
        /// <summary>
        /// Every call on an instance shares one response text and one wait handle, so calls on the
        /// same instance must not overlap.
        /// </summary>
        private const int BUFFER_SIZE = 1024;
        private string textResponse = string.Empty;
        private MensajeUsuario mensaje;
        /// <summary>
        /// The calling thread waits on this in InvocarServicio; the response and read callbacks set
        /// it on completion or failure.
        /// </summary>
        private ManualResetEvent allDone = new ManualResetEvent(false);
        /// <summary>
        /// The failure of the current call, recorded by the callbacks and thrown by InvocarServicio.
        /// </summary>
        private Exception error;
        private bool _isDisposed;
        #endregion Variables

        /// <summary>
        /// El constructor.
        /// </summary>
        internal CanalServicios()
        {
            this.mensaje = new MensajeUsuario();
        }
         /// <summary>
        /// Realizar las peticiones a los servicios CFDI en modo protegido.
        /// </summary>
        /// <param name="accessToken">accessToken</param>
        /// <param name="restUrl">restUrl</param>
        /// <param name="requestParameters">requestParameters</param>
        /// <param name="isQueryString">isQueryString</param>
        /// <param name="isZipped">isZipped</param>
        /// <param name="tipoConsulta">tipoConsulta</param>
        /// <param name="isComposed">isComposed</param>
        /// <param name="contentType">contentType</param>
        /// <returns></returns>
        internal string GetProtectedResource(string accessToken, string restUrl, Dictionary<string, string> requestParameters, bool isQueryString, 
                                             bool isZipped, TipoConsulta tipoConsulta, bool isComposed = false, string contentType = "text/plain")
        {
            string respuesta = String.Empty;
            // restUrl is relative to the SERVICIO_ZENLANIA base address.
            string url = ConfigurationManager.AppSettings["SERVICIO_ZENLANIA"] + restUrl;
            string resourceParam = requestParameters.Encode();

            HttpWebRequest webrequest;
            // Declaration sends and reviews never get the parameters in this query string; their
            // data travels in the body.
            if (!String.IsNullOrEmpty(resourceParam)
               && tipoConsulta != TipoConsulta.EnvioDeclaracion
                && tipoConsulta != TipoConsulta.RevisionDeclaracion)
                webrequest = WebRequest.Create(string.Format("{0}?{1}", url, resourceParam)) as HttpWebRequest;
            else
                webrequest = WebRequest.Create(url) as HttpWebRequest;
            try
            {
                switch (tipoConsulta)
                {
                    case TipoConsulta.Precarga:
                    case TipoConsulta.EnvioDeclaracion:
                        {
                            // For Precarga and EnvioDeclaracion the bearer value is the token
                            // HTML-encoded and then Base64-encoded; other query types send it
                            // unchanged.
                            accessToken = Base64Converter.EncodeBase64(HttpUtility.HtmlEncode(accessToken));
                            break;
                        }
                }
                webrequest.Headers.Add("Authorization", "Bearer " + accessToken);

                // isQueryString takes precedence over isComposed: a GET sends no body and ignores
                // any contenido entry.
                if (isQueryString)
                {
                    webrequest.Method = "GET";
                }
                else if (isComposed)
                {
                    //Leer el XML desde el diccionario recibido.
                    var body = Encoding.UTF8.GetBytes(requestParameters["contenido"]);
                    // The contenido entry becomes the body and is removed from the caller's
                    // dictionary, so only the remaining entries form the query string. A later
                    // call with the same dictionary no longer finds contenido.
                    requestParameters.Remove("contenido");
                    resourceParam = requestParameters.Encode();

                    // The request is rebuilt to carry the new query string, even for
                    // EnvioDeclaracion and RevisionDeclaracion. This drops the Authorization
                    // header added above, so it is added again.
                    webrequest = WebRequest.Create(string.Format("{0}?{1}", url, resourceParam)) as HttpWebRequest;
                    webrequest.Headers.Add("Authorization", "Bearer " + accessToken);
                    webrequest.Method = "POST";
                    webrequest.ContentLength = body.Length;
                    webrequest.ContentType = "text/plain";
                    Stream postData = webrequest.GetRequestStream();
                    postData.Write(body, 0, body.Length);
                    postData.Close();
                }
                else
                {
                    webrequest.Method = "POST";
                    // contenido must be present or KeyNotFoundException is thrown; here the
                    // dictionary is left unchanged.
                    var body = Encoding.UTF8.GetBytes(requestParameters["contenido"]);
                    webrequest.ContentLength = body.Length;
                    webrequest.ContentType = contentType;

                    Stream postData = webrequest.GetRequestStream();
                    postData.Write(body, 0, body.Length);
                    postData.Close();
                }
                if(isZipped)
                {
                    webrequest.Accept = "gzip, deflate";
                    webrequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                }
                this.InvocarServicio(webrequest);
                // Every double quote is stripped from zipped responses, e.g. a body of "ABC" with
                // its quotes becomes ABC; quotes inside the payload are lost too.
                if (isZipped)
                    this.textResponse = this.textResponse.Replace("\"", string.Empty);
                // textResponse keeps the text of an earlier call when this response was empty; a
                // failed call throws.
                respuesta = this.textResponse;
            }
            catch (Exception)
            {
                throw;
            }
            return respuesta;
        }

        /// <summary>
        /// Envia peticiones GET por medio de la url indicada
        /// </summary>
        /// <param name="restUrl">Ruta del servicio.</param>
        /// <param name="requestParameters">Parametros de petición.</param>
        /// <param name="contentType">Tipo de contenido.</param>
        /// <returns>Resultado del consumo a la url indicada.</returns>
        public string ObtenerRecursoLibre(string restUrl, Dictionary<string, string> requestParameters, string contentType)
        {
            try
            {
                // Unlike GetProtectedResource, restUrl here is a full address and no Authorization
                // header is sent.
                HttpWebRequest webrequest;
                var resourceParam = requestParameters.Encode();

                if (!String.IsNullOrEmpty(resourceParam))
                    webrequest = WebRequest.Create(string.Format("{0}?{1}", restUrl, resourceParam)) as HttpWebRequest;
                else
                    webrequest = WebRequest.Create(restUrl) as HttpWebRequest;

                webrequest.Method = "GET";
                webrequest.ContentType = contentType;
                this.InvocarServicio(webrequest);
            }
            catch (Exception)
            {
                throw;
            }
            // This is the shared textResponse, so an empty response returns the previous call's
            // text; a failed one throws.
            return textResponse;
        }

        /// <summary>
        /// Synchronous POST returning the raw response bytes. The contenido entry is required,
        /// becomes the body and is removed from the caller's dictionary; the other entries go in
        /// the query string. The token is sent as given, without the encoding GetProtectedResource
        /// applies to Precarga and EnvioDeclaracion.
        /// </summary>
        public byte[] ObtenerRecursoBytes(string accessToken, string restUrl, Dictionary<string, string> requestParameters, bool isQueryString, 
                                          bool isZipped, TipoConsulta tipoConsulta, bool isComposed = false, string contentType = "text/plain")
        {
            HttpWebRequest webrequest;
                var resourceParam = requestParameters.Encode();
                string url = ConfigurationManager.AppSettings["SERVICIO_ZENLANIA"] + restUrl;

                if (!String.IsNullOrEmpty(resourceParam)
                    && tipoConsulta != TipoConsulta.EnvioDeclaracion
                    && tipoConsulta != TipoConsulta.RevisionDeclaracion)
                    webrequest = WebRequest.Create(string.Format("{0}?{1}", url, resourceParam)) as HttpWebRequest;
            
                //Leer el XML desde el diccionario recibido.
                var body = Encoding.UTF8.GetBytes(requestParameters["contenido"]);
                requestParameters.Remove("contenido");
                resourceParam = requestParameters.Encode();

                webrequest = WebRequest.Create(string.Format("{0}?{1}", url, resourceParam)) as HttpWebRequest;
                webrequest.Headers.Add("Authorization", "Bearer " + accessToken);
                webrequest.Method = "POST";
                webrequest.ContentType = contentType;
                // TIMEOUT_SERVICIOS is in milliseconds and bounds this synchronous call; when it
                // elapses a WebException is thrown.
                webrequest.Timeout = Convert.ToInt32(ConfigurationManager.AppSettings["TIMEOUT_SERVICIOS"]);
                webrequest.ContentLength = body.Length;

                Stream postData = webrequest.GetRequestStream();
                postData.Write(body, 0, body.Length);
                postData.Close();
                HttpWebResponse httpWebResponse = webrequest.GetResponse() as HttpWebResponse;
                byte[] resultado = null;

            using (Stream responseStream = httpWebResponse.GetResponseStream())
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    int bytesRead = 0;
                    // Copies 4096-byte chunks until Read returns 0, the end of the body.
                    do
                    {
                        byte[] buffer = new byte[4096];
                        bytesRead = responseStream.Read(buffer, 0, 4096);
                        mStream.Write(buffer, 0, bytesRead);
                    }
                    while (responseStream.CanRead && bytesRead > 0);
                    resultado = mStream.ToArray();
                }
            }
            return resultado;
        }
        /// <summary>
        /// Invoca el servicio.
        /// </summary>
        /// <param name="webrequest">El objeto Web a salvar en el estado.</param>
        private void InvocarServicio(HttpWebRequest webrequest)
        {
            // Crear el estado al request.  
            RequestState rs = new RequestState();
            rs.request = webrequest;
            allDone.Reset();
            error = null;
            // The response is read asynchronously, so HttpWebRequest.Timeout does not apply. The
            // wait registered next aborts the request after TIMEOUT_SERVICIOS milliseconds
            // instead.
            IAsyncResult r = webrequest.BeginGetResponse(new AsyncCallback(RespCallback), rs);
            // Timeout for the request.
            ThreadPool.RegisterWaitForSingleObject(r.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), webrequest, Convert.ToInt32(ConfigurationManager.AppSettings["TIMEOUT_SERVICIOS"]), true);
            // Blocks until a callback signals, either after the whole body is read or on any
            // error, including the abort from TimeoutCallback.
            allDone.WaitOne(); 

            while (!r.IsCompleted)
            {
                Thread.Sleep(1000);
            }
            // Closed here on the calling thread, once the body has been read or the call failed.
            if (rs.response != null)
            {
                rs.response.Close();
            }
            if (error != null)
            {
                throw error;
            }
        }
        /// <summary>
        /// El timeout para el request.
        /// </summary>
        /// <param name="state">El request Web.</param>
        /// <param name="timedOut">Parametro que indica si hubo timeout.</param>
        private static void TimeoutCallback(object state, bool timedOut)
        {
            // Runs on a thread-pool thread; timedOut is false when the response arrived first, and
            // then the request is left alone.
            if (timedOut)
            {
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }
        /// <summary>
        /// Recupera la respuesta del servidor.
        /// </summary>
        /// <param name="asynchronousResult">el asincrono.</param>
        private void RespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // Obtener el estado del asyncObject.  
                RequestState rs = (RequestState)asynchronousResult.AsyncState;
                HttpWebRequest request = rs.request;

                // Recuperar el respuesta.  
                rs.response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);

                // Recuperar el response.  
                Stream streamResponse = rs.response.GetResponseStream();
                // Reading continues in ReadCallBack, which signals allDone when finished.
                rs.streamResponse = streamResponse;

                // Iniciar a leer las lineas del response.  
                streamResponse.BeginRead(rs.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), rs);
            }
            catch (Exception ex)
            {
                // Any failure, including an HTTP error status or an abort, is recorded as Codigo
                // "0" and as the error InvocarServicio throws, and releases the waiting caller.
                mensaje.Codigo = "0";
                this.error = ex;
                this.allDone.Set();
            }
        }
        /// <summary>
        /// Lee la respuesta al request
        /// </summary>
        /// <param name="asyncResult">Resultado asincrono.</param>
        private void ReadCallBack(IAsyncResult asyncResult)
        {
            try
            {
                RequestState rs = (RequestState)asyncResult.AsyncState;
                Stream streamResponse = rs.streamResponse;
                int read = streamResponse.EndRead(asyncResult);
                // Each chunk is appended and another read started; the return keeps allDone unset
                // until the stream reports 0 bytes.
                if (read > 0)
                {
                    // The decoder keeps a character split between two reads until its last bytes
                    // arrive.
                    char[] caracteres = new char[Encoding.UTF8.GetMaxCharCount(read)];
                    rs.requestData.Append(caracteres, 0, rs.decoder.GetChars(rs.BufferRead, 0, read, caracteres, 0));
                    streamResponse.BeginRead(rs.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), rs);
                    return;
                }
                else
                {
                    // An empty body leaves textResponse at its previous value.
                    if (rs.requestData.Length > 0)
                    {
                        this.textResponse = rs.requestData.ToString();
                    }
                    streamResponse.Close();
                }
            }
            catch (Exception ex)
            {
                mensaje.Codigo = "0";
                this.error = ex;
                // allDone is a ManualResetEvent, so setting it again below has no further effect.
                this.allDone.Set();
            }
            allDone.Set();
        }
        #region Invocacion a ACS Simulado
        /// <summary>
        /// Obtiene el token de acceso.
        /// </summary>
        /// <returns>El token de acceso.</returns>
        public static string ObtenerTokenAcceso()
        {
            // OAuth2 client-credentials grant; the client id and secret come from embedded
            // resources.
            Dictionary<string, string> keyValue = new Dictionary<string, string>();
            keyValue["scope"] = ConfigurationManager.AppSettings["SCOPE"];
            keyValue["grant_type"] = "client_credentials";
            keyValue["client_id"] = Resources.UserId;
            keyValue["client_secret"] = Resources.Secret;

            Dictionary<string, string> rstSecMsg = GetOAuth2ResponseFromAcs(keyValue);
            // Throws KeyNotFoundException if the response carries no access_token.
            return rstSecMsg["access_token"];
        }

        /// <summary>
        /// Lee desde el pfx.
        /// </summary>
        /// <param name="pfxFileName">El nombre del pfx</param>
        /// <param name="protectionPassword">El password.</param>
        /// <returns>La llave privada y publica.</returns>
        private static byte[] ReadBytesFromPfxFile(string pfxFileName, string protectionPassword)
        {
            byte[] fileBytes;

            // pfxFileName is a manifest resource name; an unknown name yields a null stream and
            // the reader constructor throws.
            using (Stream fs = Assembly.GetExecutingAssembly().GetManifestResourceStream(pfxFileName))
            {
                using (BinaryReader fileReader = new BinaryReader(fs))
                {
                    fileBytes = fileReader.ReadBytes((int)fs.Length);
                }
            }

            // Loading the certificate checks the password and the private key; the raw bytes, not
            // the certificate, are returned.
            X509Certificate2 cert = new X509Certificate2(fileBytes, protectionPassword);

            if (!cert.HasPrivateKey)
                throw new InvalidDataException(pfxFileName + "doesn't have a private key.");

            return fileBytes;
        }

        /// <summary>
        /// Obtiene el token desde hacia XmlString.
        /// </summary>
        /// <param name="token">El token</param>
        /// <returns>XMLString.</returns>
        public static string GetSaml2TokenString(Saml2SecurityToken token)
        {

            XmlWriterSettings settings = new XmlWriterSettings();
            StringBuilder sb = new StringBuilder();
            Saml2SecurityTokenHandler handler = new Saml2SecurityTokenHandler();
            // The result carries no XML declaration, only the token element.
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                handler.WriteToken(writer, token);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Obtiene del ACD la respuesta.
        /// </summary>
        /// <param name="requestParameters">Los parametros a solicitar</param>
        /// <returns>Los valores de la respuesta.</returns>
        public static Dictionary<string, string> GetOAuth2ResponseFromAcs(Dictionary<string, string> requestParameters)
        {

            // OAUTH_FIRST_PARAM is a format string: {0} takes the service namespace and {1} the
            // host URL.
            string acsEndpoint = String.Format(CultureInfo.InvariantCulture, ConfigurationManager.AppSettings["OAUTH_FIRST_PARAM"],
                ConfigurationManager.AppSettings["OAUT_SERVICE_NAMESPACE"], ConfigurationManager.AppSettings["ACS_HOST_URL"]);
            // Setup the http request
            WebRequest webrequest = WebRequest.Create(acsEndpoint);
            // No mutual authentication is requested from the server.
            webrequest.AuthenticationLevel = System.Net.Security.AuthenticationLevel.None;
            webrequest.ContentType = "application/x-www-form-urlencoded";
            webrequest.Method = "POST";
            string resourceParam = requestParameters.Encode();
            // ContentLength is the character count; ASCII writes one byte per character, so it
            // matches the bytes sent.
            webrequest.ContentLength = resourceParam.Length;
            StreamWriter requestWriter = new StreamWriter(webrequest.GetRequestStream(), Encoding.ASCII);
            requestWriter.Write(resourceParam);
            requestWriter.Close();

            // Read the response
            Dictionary<string, string> collection = new Dictionary<string, string>();
            // The response is closed so its connection goes back to the pool for the next call.
            using (HttpWebResponse response = webrequest.GetResponse() as HttpWebResponse)
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                collection.DecodeFromJson(sr.ReadToEnd());
            }

            return collection;
        }
        #endregion Invocacion a ACS Simulado
        /// <summary>
        /// Dispose interface method for disposing this client and reclaim the unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the first call closes the wait handle; after that InvocarServicio can no longer
            // wait on it.
            if (this._isDisposed)
                return;
            this._isDisposed = true;
            if (allDone != null)
                allDone.Close();
            GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// Clase que describe el entorno del request
    /// </summary>
    public class RequestState
    {
        #region Variables
        /// <summary>
        /// Must equal CanalServicios.BUFFER_SIZE, which is passed to BeginRead as the count for
        /// BufferRead; a larger count throws.
        /// </summary>
        private const int BUFFER_SIZE = 1024;
        public StringBuilder requestData;
        public Decoder decoder;
        public byte[] BufferRead; 
        /// <summary>
        /// Para enviar como parmatero.
        /// </summary>
        public HttpWebRequest request;
        /// <summary>
        /// Para recibir la respuesta del servidor.
        /// </summary>
        public HttpWebResponse response;
        /// <summary>
        /// El streem de la respuesta.
        /// </summary>
        public Stream streamResponse;
        #endregion

        /// <summary>
        /// Constructor del estado.
        /// </summary>
        public RequestState()
        {
            BufferRead = new byte[BUFFER_SIZE];
            requestData = new StringBuilder("");
            decoder = Encoding.UTF8.GetDecoder();
            request = null;
            streamResponse = null;
        }
    }



}
