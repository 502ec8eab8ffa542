/*
 * Reads licence records from the current user's registry, keeps those whose key matches this
 * machine's hardware GUID, and builds the tray menu before showing the pet window. When no record
 * matches, a placeholder pet is used and a repeating timer makes the pet run off and then pauses
 * it. StartPause and EndPause share _resumeTimer, which ends a pause once its interval elapses.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TaskbarPet
{
    public class AppContext : ApplicationContext
    {
        

    /// <summary>
    /// One decoded licence record; every property defaults to an empty string rather than null.
    /// </summary>
    public class Datos
{
    public string NombreCompleto { get; set; } = "";
    public string Correo { get; set; } = "";
    public string NombreMascota { get; set; } = "";
    public string Licencia { get; set; } = "";
    public string Llave { get; set; } = "";
    public string Mascota { get; set; } = "";

    public Datos() { }

}


/// <summary>
/// Gathers the matching records; the contact fields are overwritten by each match, so the last
/// matching record wins.
/// </summary>
public class Usuario
    {
        public string NombreCompleto { get; set; } = "";
        public string Correo { get; set; } = "";
        public string Llave { get; set; } = "";

        public List<Datos> MisMascotas { get; set; } = new List<Datos>();

        public Usuario() { }
    }


    private NotifyIcon _trayIcon;
        private PetForm _pet;
        private System.Windows.Forms.Timer _resumeTimer;

        public Usuario MiUsuario { get; set; } = new Usuario();

        public AppContext()
        {
            _pet = new PetForm();

            

            // OpenSubKey returns null when the key does not exist, so a first run skips straight
            // to the placeholder pet.
            using (RegistryKey rk2 = Registry.CurrentUser.OpenSubKey("Software\\TaskbarPet"))
            {
            if (rk2 != null)
            {
                // The value is expected to be a JSON array of strings, each holding one record.
                string Datosjson = rk2.GetValue("Licencia")?.ToString();
                

                if (!string.IsNullOrEmpty(Datosjson))
                {
                    List<string> listrecords = new List<string>();
                    listrecords = JsonConvert.DeserializeObject<List<string>>(Datosjson);

                    if (listrecords != null)
                    {
                        foreach (string licencia in listrecords)
                        {
                            // Each string goes through LicenseManager.DeCifrar and the resulting
                            // text is deserialized as Datos.
                            Datos infolicencia = JsonConvert.DeserializeObject<Datos>(LicenseManager.DeCifrar(licencia));

                            // Only records whose Llave equals this machine's GUID are kept; with
                            // two records, one made on another machine, a single pet is listed.
                            if (infolicencia.Llave == LicenseManager.GetHardwareGuid())
                            {
                                MiUsuario.MisMascotas.Add(infolicencia);
                            MiUsuario.Correo = infolicencia.Correo;
                            MiUsuario.Llave = infolicencia.Llave;
                            MiUsuario.NombreCompleto = infolicencia.NombreCompleto;
                        }

                        }
                    }


            }
       }
            }


            // 1. BUILD MENU
            ContextMenuStrip menu = new ContextMenuStrip();

        

   
            if (MiUsuario.MisMascotas.Count > 0)
            {
                var misMascotasMenu = new ToolStripMenuItem("Mis mascotas");
                foreach (var mascota in MiUsuario.MisMascotas)
                {
                    // Each foreach iteration has its own mascota, so every menu item switches to its
                    // own pet.
                    misMascotasMenu.DropDownItems.Add(mascota.NombreMascota ?? "", null, (s, e) => {
                        _pet.CambiarMascota(mascota);
                    });



                }
                menu.Items.Add(misMascotasMenu);
                // The first matching record becomes the pet shown at startup.
                _pet.CurrentPet = MiUsuario.MisMascotas[0];
                _pet.CambiarMascota(_pet.CurrentPet);
            }
            else
            {
                _pet.CurrentPet = new Datos()
                {
                    NombreMascota = "",
                    Mascota = "Triceratop",
                    Correo = "",
                    NombreCompleto = "Quiero ser adoptado",
                };

                System.Windows.Forms.Timer hawk = new System.Windows.Forms.Timer();
                // 300000 ms is five minutes. On each tick the pet runs off, and three seconds
                // later it is paused. Nothing here starts _resumeTimer, so the pause lasts until a
                // menu action ends it.
                hawk.Interval = 300000;
                hawk.Tick += async (s, e) =>
                {

                    await _pet.Huir();
                    await Task.Delay(3000);


                    _pet.TogglePause(true);

                };
                hawk.Start();

            }


            // The dialog receives this context and is shown modally.
            menu.Items.Add("Configuraciones", null, (s, e) => new ConfigForm(this).ShowDialog());



            var pauseMenu = new ToolStripMenuItem("Pausar");
        pauseMenu.DropDownItems.Add(" 5 min", null, (s, e) => StartPause(5));
        pauseMenu.DropDownItems.Add("15 min", null, (s, e) => StartPause(15));
        pauseMenu.DropDownItems.Add("30 min", null, (s, e) => StartPause(30));
        pauseMenu.DropDownItems.Add("Reanudar", null, (s, e) => EndPause());
        menu.Items.Add(pauseMenu);
            
            menu.Items.Add("-");
            menu.Items.Add("Salir", null, (s, e) => Exit());

            // 2. TRAY ICON
            _trayIcon = new NotifyIcon {
                Icon = new Form1().Icon, 
                ContextMenuStrip = menu, 
                Text = "Taskbar Pet", 
                Visible = true 
            };

            // 3. LOGIC TIMER
            _resumeTimer = new System.Windows.Forms.Timer();
            // EndPause stops this timer, so each pause resumes only once.
            _resumeTimer.Tick += (s, e) => EndPause();

            _pet.Show();
        }

        /// <summary>
        /// Converts minutes to milliseconds; for example, 15 becomes 900000.
        /// </summary>
        private void StartPause(int min) {
            _pet.TogglePause(true);
            _resumeTimer.Interval = min * 60 * 1000;
            _resumeTimer.Start();
        }

        /// <summary>
        /// Stopping the timer first keeps a pending tick from firing again; choosing Reanudar with
        /// no pause running just unpauses the pet.
        /// </summary>
        private void EndPause() {
            _resumeTimer.Stop();
            _pet.TogglePause(false);
        }

        private void Exit() {
            // The tray icon is hidden before exiting so it does not linger in the notification
            // area.
            _trayIcon.Visible = false;
            _pet.Close();
            Application.Exit();
        }
    }
}
