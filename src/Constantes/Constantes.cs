/*
 * Defines enumerations for navigation states, where a declaration comes from, query kinds and
 * running engine phases. Each member has an explicit integer, so stored or compared numbers keep
 * their meaning.
 */
namespace HostClientWindows.Constantes
{
    /// <summary>
    /// Estados de Navegación
    /// </summary>
    internal enum NavigationState
    {
        /// <summary>
        /// Zero is the enum default, so an uninitialized NavigationState reads as UnLogged.
        /// </summary>
        UnLogged = 0,
        Logged = 1,
        LoadCatalogs = 2,
        PreLoad = 3,
        LoadTemplate = 4,
        LoadTemporalTemplate = 5,
        TemplateLoaded = 6,
        PreLoadComplete = 7,
        LoadComplementaryTemplate = 8,
        CheckDeclaration = 9,
        ViewReceipt = 10,
        LoadCatalogsPhysics = 11,
        SessionClosed = 12,
        SessionOpen = 13,
        ReLoadTemplate = 14
    }

    internal enum OrigenDeclaracion
    {
        vacio = 0,
        servicio = 1,
        disco = 2,
    }

    /// <summary>
    /// No member is zero, so default(TipoConsulta), as in an unset field, holds 0, which matches no
    /// named value.
    /// </summary>
    internal enum TipoConsulta
    {
        Consulta = 1,
        Precarga = 2,
        EnvioDeclaracion = 3,
        RevisionDeclaracion = 4
    }

    /// <summary>
    /// Fase del Motor (Proceso en Ejecución).
    /// </summary>
    internal enum FaseMotor
    {
        CARGA_PANTALLA_INICIO = 0,
        CARGA_PLANTILLA_NUEVA = 1,
        PRECARGA_NUEVA = 2,
        CARGA_CATALOGOS_CONFIGURACION = 3,
        CARGA_PLANTILLA_LOCAL = 4,
        CARGA_DECLARACION_LOCAL = 5,
        REVISION_DECLARACION = 6,
        RECARGA_PLANTILLA = 7,
        CARGA_COMPLEMENTARIA = 8,
        CARGA_CATALOGO_SUBREGIMEN = 9,
        CARGA_CATALOGO_AREA = 10,
        CARGA_DECLARACION_VIGENTE =11,
        PRECARGA_COMPLEMENTARIA = 12
    }
}
