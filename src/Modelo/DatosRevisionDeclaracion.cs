namespace HostClientWindows.Modelo
{
    /// <summary>
    /// The review page's title and the local path of the worksheet PDF.
    /// </summary>
    internal sealed class DatosRevisionDeclaracion
    {
        public string Titulo { get; set; }
        public string Url { get; set; }
    }
}
