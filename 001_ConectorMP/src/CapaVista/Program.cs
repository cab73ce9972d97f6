/*
 * Prepares the Windows registry and loads connection settings before opening the main window. Main
 * first imports three .reg files from the executable's folder, one for each listed registry key
 * that is missing under the current user. It then deserializes Parametros.json into a Parametros
 * object. That object is passed to the ConfigComercial form only when it is non-null and has both
 * DirectorioEmpresa and SubDominio set.
 */
using ConectorMP.Modelos;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Application = System.Windows.Forms.Application;
using System.Diagnostics;

namespace CapaVista
{
    static class Program
    {
        /// <summary>
        /// Opens the key read-only under HKEY_CURRENT_USER. When it is absent, this runs regedit
        /// silently (/s) to import the .reg file named by directory, which is a file path, and
        /// returns true. When the key already exists it returns false, so each import happens only
        /// until its key is present.
        /// </summary>
        static bool CrearRegKeySistema(string szRegKeySistema, string directory)
        {
            using (RegistryKey winRegKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Default))
            using (RegistryKey winSubKey = winRegKey.OpenSubKey(szRegKeySistema))
            if (winSubKey == null)//Se verifica si el indicador se encuentra dentro de las claves del sistema
            {
                ProcessStartInfo processInfoCmd = new ProcessStartInfo("regedit.exe", $"/s \"{directory}\"");
                // Blocks until regedit exits, so each import finishes before the next one or the
                // JSON read starts.
                Process.Start(processInfoCmd).WaitForExit();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Punto de entrada principal para la aplicación.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // This default instance is overwritten by the deserialization result, which may be
            // null.
            Parametros ArchivoConexiones = new Parametros();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An exception from starting regedit or from reading or parsing the JSON shows a
            // message and ends Main without opening any window.
            try
            {

                #region ...::: CONFIGURACIONES DEL REGISTRO DE WINDOWS
                //Agrega URL específicas multifactor de seguridad de M$ Azure
                CrearRegKeySistema(@"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\windows.net\\adb2cconnect.blob.core",
                    Application.StartupPath + "\\adb2cconnectblobcore.reg");
                CrearRegKeySistema(@"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\windows.net\\qasadb2cconnect.blob.core",
                    Application.StartupPath + "\\qasadb2cconnectblobcore.reg");
                CrearRegKeySistema(@"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Internet Settings\\ZoneMap\\Domains\\windows.net\\proadb2cconnect.blob.core",
                     Application.StartupPath + "\\proadb2cconnectblobcore.reg");
                #endregion


                #region ...::: APERTURA DEL ARCHIVO DE PARAMETROS(JSON):::
                // A missing Parametros folder or file throws here and is handled by the catch
                // below.
                using (StreamReader r = File.OpenText(Application.StartupPath + "\\Parametros\\Parametros.json"))
                {
                    string json = r.ReadToEnd();
                    ArchivoConexiones = JsonConvert.DeserializeObject<Parametros>(json);

                };
                #endregion
            }
            catch (Exception e)
            {
                MessageBox.Show("Error al abrir el archivo de parámetros, Excepcion: " + e.ToString().Replace("Usuario Ejemplo\\Zoho Docs", "Ruta"));
                return;
            }

            // An empty settings file makes DeserializeObject return null; it, and a null or empty
            // DirectorioEmpresa or SubDominio, leave the window closed.
            if (ArchivoConexiones != null && !string.IsNullOrEmpty(ArchivoConexiones.DirectorioEmpresa) && !string.IsNullOrEmpty(ArchivoConexiones.SubDominio))
                Application.Run(new CapaVista.ConfigComercial(ArchivoConexiones));
            else
                MessageBox.Show("Ejecute primero la configuración del CONECTOR DrameLin, para poder sincronizar sus Productos");

        }
    }
}
