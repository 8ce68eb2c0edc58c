namespace HostClientWindows.Modelo
{
    /// <summary>
    /// An alert for the page; Origen comes back with OPERALERTERROR once it is read.
    /// </summary>
    internal sealed class MensajeAlerta
    {
        public string Origen { get; set; }
        public string Mensaje { get; set; }
    }
}
