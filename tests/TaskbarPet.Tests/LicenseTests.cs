/*
 * Tests LicenseManager and the settings dialog. DeCifrar must reject text that is not Base64 and
 * Base64 that does not decrypt, and the hardware GUID must parse and repeat. The dialog must show
 * the key and refuse bad licences without writing the registry. Switching pets must restart the
 * entrance with full timings.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Xunit;
using static TaskbarPet.Tests.Ui;

namespace TaskbarPet.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void DeCifrar_RechazaTextoQueNoEsLicencia()
        {
            Assert.Throws<FormatException>(() => LicenseManager.DeCifrar("esto no es una licencia"));
            // This is well-formed Base64, so it gets past FromBase64String and fails in decryption
            // instead.
            Assert.ThrowsAny<CryptographicException>(() => LicenseManager.DeCifrar("QUJDREVGR0hJSktMTU5PUA=="));
        }

        [Fact]
        public void GetHardwareGuid_DaLaMismaRespuestaDosVeces()
        {
            string guid = LicenseManager.GetHardwareGuid();
            Assert.True(Guid.TryParse(guid, out _));
            Assert.Equal(guid, LicenseManager.GetHardwareGuid());
        }

        [Fact]
        public void Configuraciones_MuestraLaLlave_YAdoptar_RechazaLicenciasInvalidas() => ConLaApp((app, pet) =>
        {
            // Posted rather than invoked, so the test thread is not held inside the click; the
            // test then polls OpenForms for the dialog.
            Post(() => Item(app, "Configuraciones").PerformClick());
            Esperar(() => Application.OpenForms.OfType<ConfigForm>().Any(), 10);
            ConfigForm config = Run(() => Application.OpenForms.OfType<ConfigForm>().Single());
            Assert.Equal(LicenseManager.GetHardwareGuid(), Run(() => Campo<TextBox>(config, "_llave").Text));
            Assert.Equal("", Run(() => Campo<Label>(config, "_adopciones").Text));
            // An empty paste and an undecryptable one must both be refused.
            foreach (string licencia in new[] { "", "QUJDREVGR0hJSktMTU5PUA==" })
            {
                string estado = Run(() =>
                {
                    Campo<Label>(config, "_estado").Text = "";
                    Campo<TextBox>(config, "_licencia").Text = licencia;
                    Campo<Button>(config, "_adoptar").PerformClick();
                    return Campo<Label>(config, "_estado").Text;
                });
                Assert.Contains("no es válida", estado);
                // The registry value stays absent, so a refused licence is never stored.
                Assert.Null(SinLicencias.Licencia());
            }
            Run(() => config.Close());
        });

        [Fact]
        public void CambiarMascota_ReiniciaLaEntradaConElSaludoAdoptado() => ConLaApp((app, pet) =>
        {
            // Waits until the first entrance's door has moved off its closed width of 100.
            Esperar(() => Campo<float>(pet, "_doorWidth") < 100, 5);
            var adoptada = new AppContext.Datos
            {
                Mascota = "Triceratop",
                NombreMascota = "Rex",
                NombreCompleto = "Ana Pérez",
                Correo = "ana@example.com",
            };
            var cambio = System.Diagnostics.Stopwatch.StartNew();
            Run(() =>
            {
                pet.CambiarMascota(adoptada);
                Assert.Same(adoptada, pet.CurrentPet);
                Assert.Equal("Entering", Estado(pet));
                // The new entrance has taken its first 4 px step from a closed door.
                Assert.Equal(96f, Campo<float>(pet, "_doorWidth"));
                Assert.Equal(960, pet.Width);
            });
            // The first loop ends at the switch, so the new door and greeting take their full
            // 1.25 s and 7.5 s.
            EsperarQueCamine(pet);
            // 1.25 s + 7.5 s = 8.75 s, so more than 8.5 s shows neither phase was cut short by the
            // first loop.
            Assert.True(cambio.Elapsed.TotalSeconds > 8.5, cambio.Elapsed.ToString());
        });
    }
}
