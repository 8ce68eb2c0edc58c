/*
 * Public enumeration of document kinds numbered 1 to 10. Each kind carries a System.ComponentModel
 * Description attribute with an uppercase label that can be read through reflection.
 */
using System.ComponentModel;

namespace Zenlania.DeclaracionesAnuales.Entidad.Enumeracion
{
    public enum TipoDocumento
    {
        /// <summary>
        /// Labels differ from member names; for example, Declaraciones is labelled in the singular.
        /// </summary>
        [Description("DECLARACION")]
        Declaraciones = 1,
        [Description("DECLARACION PAGADA")]
        DeclaracionesPagadas = 2,
        [Description("REIMPRESION DE ACUSE")]
        ReImpresionDeAcuse = 3,
        [Description("OBLIGACION DECLARADA")]
        ObligacionesDeclaradas = 4,
        [Description("IMPRESION DE ACUSE")]
        ImpresionDeAcuse = 5,
        [Description("VALIDACION DE REGLAS")]
        ValidacionReglas = 6,
        [Description("COPIA CERTIFICADA")]
        CopiaCertificada = 7,
        [Description("IMPRESION DECLARACION")]
        ImpresionDeclaracion = 8,
        [Description("REVISION DECLARACION")]
        RevisionDeclaracion = 9,
        [Description("COPIA CERTIFICADA DECLARACION PAGADA")]
        CopiaDeclaracionesPagadas = 10
    }
}
