/*
 * Code and text of a service reply, as Host.LlenarMensajeUsuario builds it.
 */
namespace HostClientWindows.Modelo
{
    internal sealed class MensajeUsuario
    {
        public string Codigo { get; set; }
        public string Mensaje { get; set; }
    }
}
