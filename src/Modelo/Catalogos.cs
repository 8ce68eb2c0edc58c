/*
 * Holds each catalog service reply as raw text; Host fills the first six together and the
 * sub-regime and area catalogs separately.
 */
namespace HostClientWindows.Modelo
{
    internal sealed class Catalogos
    {
        public string CatalogoEjercicios { get; set; }
        public string CatalogoPeriodicidad { get; set; }
        public string CatalogoPeriodo { get; set; }
        public string CatalogoTiposDeclaracion { get; set; }
        public string CatalogoTiposComplementaria { get; set; }
        public string CatalogoRegimenes { get; set; }
        public string CatalogoSubRegimenes { get; set; }
        public string CatalogoAreasGeograficas { get; set; }
    }
}
