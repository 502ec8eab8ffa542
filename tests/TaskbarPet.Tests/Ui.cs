using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskbarPet.Tests
{
    /// <summary>
    /// One thread with a message loop for all the tests, as Program.Main gives the program: Mono posts
    /// every await's continuation to the first thread that made a control. Salir ends the loop, so it
    /// starts again.
    /// </summary>
    internal static class Ui
    {
        private static readonly Control Marshal = Start();

        private static Control Start()
        {
            Control control = null;
            var listo = new ManualResetEventSlim();
            var hilo = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                listo.Set();
                while (true)
                {
                    // Application.Run uninstalls the WinForms context when Salir ends it.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    Application.Run();
                }
            }) { IsBackground = true };
            hilo.SetApartmentState(ApartmentState.STA);
            hilo.Start();
            listo.Wait();
            return control;
        }

        public static T Run<T>(Func<T> f) => (T)Marshal.Invoke(f);

        public static void Run(Action a) => Marshal.Invoke(a);

        public static void Post(Action a) => Marshal.BeginInvoke(a);

        public static void Esperar(Func<bool> condicion, int segundos)
        {
            DateTime fin = DateTime.Now.AddSeconds(segundos);
            while (!Run(condicion))
            {
                Assert.True(DateTime.Now < fin, "timed out");
                Thread.Sleep(50);
            }
        }

        // Starts the app with no licence, runs the test on it, and leaves through Salir.
        public static void ConLaApp(Action<AppContext, PetForm> prueba)
        {
            using (new SinLicencias())
            {
                AppContext app = Run(() => new AppContext());
                try
                {
                    prueba(app, Campo<PetForm>(app, "_pet"));
                }
                finally
                {
                    Run(() => Item(app, "Salir").PerformClick());
                }
            }
        }

        public static T Campo<T>(object o, string nombre) =>
            (T)o.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        public static string Estado(PetForm pet) => Campo<object>(pet, "_state").ToString();

        public static void EsperarQueCamine(PetForm pet) => Esperar(() => Estado(pet) == "Walking", 20);

        public static ToolStripItem Item(AppContext app, string texto) =>
            Campo<NotifyIcon>(app, "_trayIcon").ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == texto);

        // The stand-in's taskbar is 40 px high along the bottom of the screen; the pet is 100 px.
        public static int Piso() => Screen.PrimaryScreen.Bounds.Bottom - 40 - 100;
    }

    /// <summary>Runs a test with no licence in HKCU\Software\TaskbarPet and puts back what was there.</summary>
    internal sealed class SinLicencias : IDisposable
    {
        private const string Ruta = "Software\\TaskbarPet";
        private readonly object _guardada = Licencia();

        public SinLicencias()
        {
            if (_guardada != null)
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(Ruta, true)) rk.DeleteValue("Licencia");
        }

        public static object Licencia()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(Ruta)) return rk?.GetValue("Licencia");
        }

        public void Dispose()
        {
            if (_guardada != null)
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(Ruta)) rk.SetValue("Licencia", _guardada);
            else
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(Ruta, true)) rk?.DeleteValue("Licencia", false);
        }
    }
}
