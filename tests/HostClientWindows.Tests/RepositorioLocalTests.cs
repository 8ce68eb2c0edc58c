/*
 * xUnit builds a new instance of this class for every test, so Apoyo.Preparar runs before each one
 * and every test starts from the state it sets up. Drafts are saved through RepositorioLocal,
 * while sign-in tokens, preloads and sample returns come from Apoyo. The assertions check what
 * lands under Apoyo.Datos and what the listing, loading and deleting methods return. A draft is
 * listed only when a preload was saved with the same Parametros; a draft without one is set aside.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HostClientWindows.Constantes;
using HostClientWindows.Modelo;
using HostClientWindows.Services;
using HostClientWindows.Tools;
using Newtonsoft.Json;
using Xunit;

namespace HostClientWindows.Tests
{
    /// <summary>
    /// The local drafts and the taxpayer's data, through RepositorioLocal and Host as frmPrincipal
    /// calls them.
    /// </summary>
    public class RepositorioLocalTests
    {
        public RepositorioLocalTests()
        {
            Apoyo.Preparar();
        }

        [Fact]
        public void BorradorGuardadoEstaCifradoYVuelveEntero()
        {
            Parametros parametros = Apoyo.Parametros(Apoyo.RfcFisica, "1", "2025");
            string declaracion = Apoyo.Declaracion(Apoyo.RfcFisica, "2025");
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                repositorio.GuardarDeclaracionDisco(declaracion, parametros);

                // Saving fills idForma from the parameters: the RFC, then the second and third
                // arguments given to Apoyo.Parametros, then -1-0. The same id names the file on
                // disk.
                Assert.Equal("LOPA800101AB1-1-2025-1-0", parametros.idForma);
                Assert.True(repositorio.VerificarConfiguracion(parametros));
                string enDisco = File.ReadAllText(Apoyo.Datos + "/Declaraciones/LOPA800101AB1-1-2025-1-0.xml");
                Assert.Contains("EncryptedData", enDisco);
                // The file holds XML encryption output, so the draft text never appears there in
                // plain form.
                Assert.DoesNotContain(declaracion, enDisco);
                Assert.Equal(declaracion, repositorio.CargarDatosPlantillaTemporalXML(new Parametros { idForma = parametros.idForma }));

                // Apoyo.Declaracion gives Base64, and decoding it gives plain markup. The
                // repository returns whichever of the two forms was saved, unchanged.
                string marcado = Base64Converter.DecodeBase64(declaracion);
                repositorio.GuardarDeclaracionDisco(marcado, parametros);
                Assert.Equal(marcado, repositorio.CargarDatosPlantillaTemporalXML(parametros));
            }
        }

        [Fact]
        public void InicioListaBorradoresConPrecargaCadaRfcUnaVezYApartaLosDemas()
        {
            string token = Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025");
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                foreach (string ejercicio in new[] { "2024", "2025" })
                {
                    Parametros parametros = Apoyo.Parametros(Apoyo.RfcFisica, "1", ejercicio);
                    // Each year's preload is saved before its draft. The draft for the company RFC
                    // on the next line has no preload.
                    Apoyo.GuardarPrecarga(parametros, token);
                    repositorio.GuardarDeclaracionDisco(Apoyo.Declaracion(Apoyo.RfcFisica, ejercicio), parametros);
                }
                repositorio.GuardarDeclaracionDisco(Apoyo.Declaracion(Apoyo.RfcMoral, "2025"), Apoyo.Parametros(Apoyo.RfcMoral, "10", "2025"));

                List<Declaraciones> declaraciones = JsonConvert.DeserializeObject<List<Declaraciones>>(repositorio.ConsultarDeclaraciones());
                List<Catalogo> rfcs = JsonConvert.DeserializeObject<List<Catalogo>>(repositorio.ConsultarContribuyentes());

                // Names are built as RFC, regime description, year and declaration type, so regime
                // "1" shows as "Sueldos y salarios".
                Assert.Equal(new[] { "LOPA800101AB1-Sueldos y salarios-2024-Normal", "LOPA800101AB1-Sueldos y salarios-2025-Normal" }, declaraciones.Select(d => d.nombre).OrderBy(n => n));
                Assert.Contains(declaraciones, d => d.idForma == "LOPA800101AB1-1-2025-1-0");
                // The taxpayer list starts with an entry "0" and holds the physical-person RFC
                // only once, even though it has two drafts.
                Assert.Equal(new[] { "0", Apoyo.RfcFisica }, rfcs.Select(r => r.Id));
                Assert.False(File.Exists(Apoyo.Datos + "/Declaraciones/CEJ010101AA1-10-2025-1-0.xml"));
                // The draft without a preload is renamed to .deleted rather than removed, which
                // keeps it out of the listing.
                Assert.True(File.Exists(Apoyo.Datos + "/Declaraciones/CEJ010101AA1-10-2025-1-0.deleted"));
            }
        }

        [Fact]
        public void CatalogosDelContribuyenteSeReconstruyenDesdeDiscoComoSeGuardaronAlUltimo()
        {
            Parametros parametros = Apoyo.Parametros(Apoyo.RfcFisica, "2", "2025");
            Host host = new Host();
            // ObtenerCatalogoSubregimen must run first. The Catalogos returned by
            // ObtenerCatalogoArea also holds the subregime catalog, as the check on "Servicios
            // profesionales" below relies on.
            host.ObtenerCatalogoSubregimen();
            Catalogos guardados = host.ObtenerCatalogoArea();
            Catalogos reconstruidos = new Catalogos();
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                repositorio.GuardarCatalogoSubRegimen(parametros, guardados);
                repositorio.GuardarCatalogoArea(parametros, guardados);
                // Saving the area catalog a second time replaces the first copy, so the rebuild
                // must return this one-entry list.
                guardados.CatalogoAreasGeograficas = JsonConvert.SerializeObject(new[] { new Catalogo { Id = "1", Descripcion = "Resto del país" } });
                repositorio.GuardarCatalogoArea(parametros, guardados);
                repositorio.LlenarCatalogos(parametros, reconstruidos);
            }

            Assert.Equal(guardados.CatalogoSubRegimenes, reconstruidos.CatalogoSubRegimenes);
            Assert.Contains("Servicios profesionales", reconstruidos.CatalogoSubRegimenes);
            Assert.Equal(guardados.CatalogoAreasGeograficas, reconstruidos.CatalogoAreasGeograficas);
        }

        [Fact]
        public void EliminarDeclaracionQuitaElBorradorConSusArchivos()
        {
            Parametros parametros = Apoyo.Parametros(Apoyo.RfcFisica, "1", "2025");
            Apoyo.GuardarPrecarga(parametros, Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025"));
            using (RepositorioLocal repositorio = new RepositorioLocal())
            {
                repositorio.GuardarDeclaracionDisco(Apoyo.Declaracion(Apoyo.RfcFisica, "2025"), parametros);
                repositorio.GuardarHojaTrabajo(parametros, new byte[] { 37, 80, 68, 70 });

                Assert.True(repositorio.EliminarDeclaracion(parametros.idForma, string.Empty));

                // Every file named by that idForma, in any subfolder and including the worksheet,
                // is gone.
                Assert.Empty(Directory.GetFiles(Apoyo.Datos, "LOPA800101AB1-1-2025-1-0.*", SearchOption.AllDirectories));
                Assert.Equal("[]", repositorio.ConsultarDeclaraciones());
                // An id that contains path parts is refused with false.
                Assert.False(repositorio.EliminarDeclaracion("../Declaraciones", string.Empty));
            }
        }

        [Fact]
        public void DatosDelContribuyenteDesdeElTokenYDesdeLaPrecargaLocal()
        {
            Parametros nueva = Apoyo.Parametros(null, "1", "2025");
            // A new return with a null RFC takes its data from the token alone. The RFC is copied
            // into the Parametros, and origen stays null for OrigenDeclaracion.vacio.
            DatosContribuyente token = JsonConvert.DeserializeObject<DatosContribuyente>(
                new Host().LlenarDatosContribuyente(Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025"), nueva, OrigenDeclaracion.vacio));

            Assert.Equal(new[] { "ANA LOPEZ PEREZ", Apoyo.RfcFisica, "F", "new", null }, new[] { token.nombre, token.rfc, token.tipopersona, token.forma, token.origen });
            Assert.Equal(Apoyo.RfcFisica, nueva.rfc);

            Parametros fisica = Apoyo.Parametros(Apoyo.RfcFisica, "1", "2025");
            Parametros moral = Apoyo.Parametros(Apoyo.RfcMoral, "10", "2025");
            Apoyo.GuardarPrecarga(fisica, Apoyo.IniciarSesion(Apoyo.RfcFisica, "Prueba2025"));
            Apoyo.GuardarPrecarga(moral, Apoyo.IniciarSesion(Apoyo.RfcMoral, "Moral2025"));
            // With an empty token and OrigenDeclaracion.disco, the data comes from the preload
            // saved for these parameters.
            DatosContribuyente localFisica = JsonConvert.DeserializeObject<DatosContribuyente>(new Host().LlenarDatosContribuyente(string.Empty, fisica, OrigenDeclaracion.disco));
            DatosContribuyente localMoral = JsonConvert.DeserializeObject<DatosContribuyente>(new Host().LlenarDatosContribuyente(string.Empty, moral, OrigenDeclaracion.disco));

            Assert.Equal(new[] { "ANA LOPEZ PEREZ", "F", "tmp", "temporal", "disco", "Del ejercicio" }, new[] { localFisica.nombre, localFisica.tipopersona, localFisica.forma, localFisica.tipodisco, localFisica.origen, localFisica.periodotexto });
            // A company's name is its business name followed by its company type, as
            // Servidor.Nombre builds it.
            Assert.Equal(new[] { "COMERCIALIZADORA EJEMPLO SA DE CV", Apoyo.RfcMoral, "M" }, new[] { localMoral.nombre, localMoral.rfc, localMoral.tipopersona });
        }
    }
}
