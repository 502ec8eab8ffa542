/*
 * Shows a fixed-size dialog with this machine's hardware GUID, the current user's name, email and
 * adopted pets, and a box for pasting a licence. Clicking Adoptar decrypts the pasted text with
 * LicenseManager. It rejects the text unless it yields a Datos whose Llave equals this machine's
 * GUID. A valid licence's raw text is appended to the JSON list in the registry value Licencia.
 * The running pets are not changed, so the status line tells the user the pet arrives on the next
 * start.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TaskbarPet
{
    /// <summary>
    /// The Configuraciones dialog: this machine's key, who adopted which pets, and adopting a pet
    /// with a licence.
    /// </summary>
    public class ConfigForm : Form
    {
        private readonly TextBox _llave = new TextBox();
        private readonly Label _adopciones = new Label();
        private readonly TextBox _licencia = new TextBox();
        private readonly Button _adoptar = new Button();
        private readonly Label _estado = new Label();

        public ConfigForm(AppContext app)
        {
            this.Text = "Configuraciones";
            // A new Form1 is created only to read its Icon; that instance is never shown.
            this.Icon = new Form1().Icon;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 320);

            // A licence must carry this key as its Llave.
            _llave.SetBounds(12, 30, 396, 20);
            _llave.ReadOnly = true;
            _llave.Text = LicenseManager.GetHardwareGuid();

            AppContext.Usuario usuario = app.MiUsuario;
            _adopciones.SetBounds(12, 82, 396, 60);
            // With a blank name and email and no pets, the text before Trim is " \n", so the label
            // ends up empty, which LicenseTests checks with no licence installed.
            _adopciones.Text = ($"{usuario.NombreCompleto} {usuario.Correo}\n"
                + string.Join(", ", usuario.MisMascotas.Select(m => m.NombreMascota))).Trim();

            _licencia.SetBounds(12, 170, 396, 60);
            _licencia.Multiline = true;

            _adoptar.SetBounds(12, 240, 90, 26);
            _adoptar.Text = "Adoptar";
            _adoptar.Click += (s, e) => Adoptar();

            _estado.SetBounds(110, 240, 298, 70);

            this.Controls.Add(new Label { Text = "Llave de este equipo:", Bounds = new Rectangle(12, 10, 396, 18) });
            this.Controls.Add(_llave);
            this.Controls.Add(new Label { Text = "Adoptado por:", Bounds = new Rectangle(12, 62, 396, 18) });
            this.Controls.Add(_adopciones);
            this.Controls.Add(new Label { Text = "Pega aquí tu licencia:", Bounds = new Rectangle(12, 150, 396, 18) });
            this.Controls.Add(_licencia);
            this.Controls.Add(_adoptar);
            this.Controls.Add(_estado);
        }

        private void Adoptar()
        {
            string licencia = _licencia.Text.Trim();
            AppContext.Datos datos;
            try
            {
                // Any throw from Base64, decryption or JSON parsing falls to the catch. Text that
                // decrypts to empty JSON gives null here, so both cases reach the invalid branch
                // below.
                datos = JsonConvert.DeserializeObject<AppContext.Datos>(LicenseManager.DeCifrar(licencia));
            }
            catch (Exception)
            {
                datos = null;
            }
            // The Llave must match this machine's GUID string exactly, so a licence made for
            // another machine's adapters is refused.
            if (datos == null || datos.Llave != LicenseManager.GetHardwareGuid())
            {
                _estado.Text = "Esta licencia no es válida para este equipo.";
                return;
            }

            // The same list of licences that AppContext reads at start.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\TaskbarPet"))
            {
                // A missing value reads as "", which deserializes to null, so the first adoption
                // starts a new list.
                List<string> licencias = JsonConvert.DeserializeObject<List<string>>(rk.GetValue("Licencia")?.ToString() ?? "")
                    ?? new List<string>();
                licencias.Add(licencia);
                // The whole list is written back as one JSON string, so licences adopted earlier
                // are kept alongside the new one.
                rk.SetValue("Licencia", JsonConvert.SerializeObject(licencias));
            }
            _estado.Text = $"¡{datos.NombreMascota} fue adoptado! Llegará en el próximo inicio.";
        }
    }
}
