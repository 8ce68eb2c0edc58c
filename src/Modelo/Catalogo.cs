namespace HostClientWindows.Modelo
{
    /// <summary>
    /// One entry of a catalog. Two entries are equal when both Id and Descripcion are, so Distinct
    /// drops repeated ones.
    /// </summary>
    internal sealed class Catalogo
    {
        public string Id { get; set; }
        public string Descripcion { get; set; }

        public override bool Equals(object obj)
        {
            Catalogo otro = obj as Catalogo;
            return otro != null && Id == otro.Id && Descripcion == otro.Descripcion;
        }

        public override int GetHashCode()
        {
            return (Id + "|" + Descripcion).GetHashCode();
        }
    }
}
