using System.IO;
using System.Reflection;
using Xunit;

namespace ConectorMP.Tests
{
    /// <summary>The program's start, CapaVista.Program.Main, on the Parametros.json beside the executable.</summary>
    public class InicioTests
    {
        [Fact]
        public void Main_SinParametrosPideLaConfiguracionYNoAbreLaVentana()
        {
            Empresa.JuntoAlEjecutable();
            var archivo = Path.Combine(Empresa.Salida, "Parametros", "Parametros.json");
            var original = File.ReadAllText(archivo);
            var main = typeof(CapaVista.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                // An empty file, and one whose settings are missing (null).
                foreach (var contenido in new[] { "", "{}" })
                {
                    File.WriteAllText(archivo, contenido);
                    var ventanas = Sesion.CierraMensajes(() => main.Invoke(null, new object[] { new string[0] }));
                    Assert.DoesNotContain("ConfigComercial", ventanas);
                    Assert.Single(ventanas);
                }
            }
            finally { File.WriteAllText(archivo, original); }
        }
    }
}
