using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace TaskbarPet
{
    /// <summary>
    /// Reads adoption licences: Base64 text of the AES-encrypted JSON of an AppContext.Datos, whose
    /// Llave binds it to one machine. Licences are issued elsewhere; nothing here encrypts.
    /// </summary>
    public static class LicenseManager
    {
        private static readonly byte[] Clave = Convert.FromBase64String("ZPlIIGDRy9NeAjLQk2bm18cTZpVCM9/05gKUYXeWlMg=");
        private static readonly byte[] Vector = Convert.FromBase64String("JBZOTjL9ilGZikmFjbAGcg==");

        /// <summary>
        /// This machine's hardware GUID: an MD5 over the physical addresses of its network adapters,
        /// sorted so that it is the same on every start.
        /// </summary>
        public static string GetHardwareGuid()
        {
            string direcciones = string.Join(",", NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(d => d.Length > 0)
                .OrderBy(d => d, StringComparer.Ordinal));
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(direcciones))).ToString();
            }
        }

        /// <summary>
        /// The licence's plain JSON. Text that is not a licence throws FormatException or
        /// CryptographicException.
        /// </summary>
        public static string DeCifrar(string licencia)
        {
            byte[] cifrado = Convert.FromBase64String(licencia);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform descifrador = aes.CreateDecryptor(Clave, Vector))
            {
                return Encoding.UTF8.GetString(descifrador.TransformFinalBlock(cifrado, 0, cifrado.Length));
            }
        }
    }
}
