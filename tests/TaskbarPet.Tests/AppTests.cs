/*
 * UI tests that start the app with no licence through Ui.ConLaApp, drive it on the shared UI
 * thread and read private fields by reflection. They cover the default pet and tray menu, and that
 * pausing hides the pet while resuming returns it to the taskbar floor. They also cover the jump
 * and run-away reactions to clicks, turning back at the screen edge, and that Salir hides the tray
 * icon.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static TaskbarPet.Tests.Ui;

namespace TaskbarPet.Tests
{
    public class AppTests
    {
        /// <summary>
        /// OnClick is protected on Control, so reflection raises the form's click as a user click
        /// would, without a real mouse event.
        /// </summary>
        private static void Clic(PetForm pet) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pet, new object[] { System.EventArgs.Empty });

        [Fact]
        public void SinLicencia_ArrancaConLaMascotaPorDefectoYSuMenu() => ConLaApp((app, pet) => Run(() =>
        {
            Assert.Equal("Triceratop", pet.CurrentPet.Mascota);
            Assert.Equal("", pet.CurrentPet.NombreMascota);
            Assert.True(pet.Visible);
            Assert.Equal(Piso(), pet.Top);
            var menu = Campo<NotifyIcon>(app, "_trayIcon").ContextMenuStrip.Items.Cast<ToolStripItem>();
            Assert.Equal(new[] { "Configuraciones", "Pausar", "Salir" },
                menu.Where(i => !(i is ToolStripSeparator)).Select(i => i.Text));
            var pausar = (ToolStripMenuItem)Item(app, "Pausar");
            Assert.Equal(new[] { " 5 min", "15 min", "30 min", "Reanudar" },
                pausar.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
        }));

        [Fact]
        public void Pausar_EscondeLaMascota_YReanudar_LaDevuelveAlTaskbar() => ConLaApp((app, pet) =>
        {
            EsperarQueCamine(pet);
            var pausar = (ToolStripMenuItem)Item(app, "Pausar");
            Run(() =>
            {
                pausar.DropDownItems[0].PerformClick();
                Assert.False(pet.Visible);
                pet.Top = 50;
                pausar.DropDownItems[3].PerformClick();
                Assert.True(pet.Visible);
                Assert.Equal(Piso(), pet.Top);
            });
        });

        [Fact]
        public void ClicsUnoACuatro_Saltan_YElQuinto_HuyeYVuelveCaminando() => ConLaApp((app, pet) =>
        {
            EsperarQueCamine(pet);
            for (int clic = 1; clic <= 4; clic++)
            {
                // Each click waits for the ground, where a click starts a jump.
                string tras = null;
                // Esperar runs this whole lambda on the UI thread, so the state check, the click
                // and the read of the new state happen with no tick in between.
                Esperar(() =>
                {
                    if (Estado(pet) != "Walking" && Estado(pet) != "Standing") return false;
                    Clic(pet);
                    tras = Estado(pet);
                    return true;
                }, 10);
                Assert.Equal("Jumping", tras);
            }
            // The fifth click, made after four jumps, is expected to switch the pet to RunningAway
            // at once.
            Run(() => Clic(pet));
            Assert.Equal("RunningAway", Run(() => Estado(pet)));
            // The pet must disappear within 5 s and then reappear within another 5 s, walking on
            // the taskbar floor.
            Esperar(() => !pet.Visible, 5);
            Esperar(() => pet.Visible, 5);
            Run(() =>
            {
                Assert.Equal("Walking", Estado(pet));
                Assert.Equal(Piso(), pet.Top);
            });
        });

        [Fact]
        public void AlPasarElBordeDeLaPantalla_VuelveHaciaDentro() => ConLaApp((app, pet) =>
        {
            EsperarQueCamine(pet);
            // borde is the largest Left that keeps the whole pet on the primary screen. Starting
            // 40 px beyond it, the pet must get more than 20 px back inside, which is 60 px of
            // travel, within 10 s.
            int borde = Run(() => Screen.PrimaryScreen.Bounds.Width - pet.Width);
            Run(() => pet.Left = borde + 40);
            Esperar(() => pet.Left < borde - 20, 10);
        });

        [Fact]
        public void Salir_EscondeElIconoDeLaBandeja()
        {
            NotifyIcon icono = null;
            // The icon is only captured inside the run; it is checked after ConLaApp's finally has
            // clicked Salir.
            ConLaApp((app, pet) => icono = Campo<NotifyIcon>(app, "_trayIcon"));
            Assert.False(Run(() => icono.Visible));
        }
    }
}
