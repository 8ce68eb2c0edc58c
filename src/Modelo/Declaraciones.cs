/*
 * Pairs a declaration's display name with its form identifier.
 */
namespace HostClientWindows.Modelo
{
    internal sealed class Declaraciones
    {
        public string nombre { get; set; }
        public string idForma { get; set; }
    }
}
