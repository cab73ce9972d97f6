using System.IO;
using ConectorMP.Modelos;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConectorMP.Tests
{
    /// <summary>
    /// A company of its own for a test, laid out below the installation's DirectorioBase from the
    /// stand-in's schema, and the program's Parametros.json pointed at it; Quita removes it again,
    /// so the program's company list holds only the installation's companies.
    /// </summary>
    static class Empresa
    {
        public static string DirectorioBase =>
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Computación en Acción, SA CV\CONTPAQ I COMERCIAL").GetValue("DirectorioBase").ToString();

        public static string Salida => System.AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The program reads Parametros\Parametros.json and writes Bitacora\ beside its executable
        /// (Application.StartupPath); under the test host that is the host's folder, so both are
        /// linked there from the test output.
        /// </summary>
        public static void JuntoAlEjecutable()
        {
            if (enlazado) return;
            enlazado = true;
            var inicio = System.Windows.Forms.Application.StartupPath;
            foreach (var carpeta in new[] { "Parametros", "Bitacora" })
                System.Diagnostics.Process.Start("ln", "-sfn \"" + Path.Combine(Salida, carpeta) + "\" \"" + Path.Combine(inicio, carpeta) + "\"").WaitForExit();
            // LoginFenreto's static constructor reads the sign-in settings once and shows a message box
            // when that fails; closing it lets the tests that rest on the sign-in fail instead of wait.
            Sesion.CierraMensajes(() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LoginFenreto).TypeHandle));
        }

        static bool enlazado;

        public static Parametros Nueva(string catalogo)
        {
            JuntoAlEjecutable();
            var carpeta = Path.Combine(DirectorioBase, catalogo);
            Directory.CreateDirectory(carpeta);
            File.Delete(Path.Combine(carpeta, SDK_Comercial.ArchivoEmpresa));
            Ejecuta(carpeta, File.ReadAllText(Path.Combine(Salida, "empresa.sql")) + "; INSERT INTO admParametros (CNOMBREEMPRESA, CRFCEMPRESA) VALUES ('Pruebas', 'EPR010101AB1')");
            var parametros = JsonConvert.DeserializeObject<Parametros>(File.ReadAllText(Path.Combine(Salida, "Parametros", "Parametros.json")));
            parametros.BDD = catalogo;
            parametros.DirectorioEmpresa = carpeta;
            return parametros;
        }

        public static void Quita(string carpeta) => Directory.Delete(carpeta, true);

        public static void Ejecuta(string carpeta, string sql)
        {
            using (var c = new SqliteConnection("Data Source=" + Path.Combine(carpeta, SDK_Comercial.ArchivoEmpresa)))
            {
                c.Open();
                using (var cmd = new SqliteCommand(sql, c)) cmd.ExecuteNonQuery();
            }
        }

        public static object Valor(Parametros p, string sql)
        {
            using (var c = new SqliteConnection("Data Source=" + Path.Combine(p.DirectorioEmpresa, SDK_Comercial.ArchivoEmpresa)))
            {
                c.Open();
                using (var cmd = new SqliteCommand(sql, c)) return cmd.ExecuteScalar();
            }
        }
    }
}
