/*
 * Current RFC, regime and fiscal year; Host copies regime and year from preload requests.
 */
namespace HostClientWindows.Modelo
{
    internal sealed class Configuracion
    {
        public string RFC { get; set; }
        public string Regimen { get; set; }
        public string Ejercicio { get; set; }
    }
}
