using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ConectorMP.Helpers;
using Microsoft.CSharp;
using Xunit;

namespace ConectorMP.Tests
{
    /// <summary>Sign-in through the store's settings, the MSAL B2C client and the token cache file.</summary>
    public class SesionTests
    {
        const string Tenant = "3e9a7c51-2b8d-4f06-a1c4-9d7e5b3f2a68";

        [Fact]
        public void LoginFenreto_TomaLaConfiguracionDeLaTienda()
        {
            Empresa.JuntoAlEjecutable();
            Assert.NotNull(LoginFenreto.PublicClientApp);
            Assert.Equal(new[] { "https://demo.conector.test/api/orders.read", "https://demo.conector.test/api/orders.write", "https://demo.conector.test/api/user.read" }, LoginFenreto.ApiScopes);
            Assert.Equal("https://localhost:8443/tfp/" + Tenant + "/B2C_1_susi", LoginFenreto.AuthoritySignUpSignIn);
            Assert.Equal("https://localhost:8443/tfp/" + Tenant + "/B2C_1_edit", LoginFenreto.AuthorityEditProfile);
            Assert.Equal("https://localhost:8443/tfp/" + Tenant + "/B2C_1_reset", LoginFenreto.AuthorityResetPassword);
        }

        [Fact]
        public void GetAccounts_NuloSinSesion_YElTokenDelUsuarioDespues_TambienEnOtroProceso()
        {
            Sesion.Cierra();
            Assert.Null(TokenCacheHelper.GetAccounts());

            Sesion.Inicia();
            var claims = Sesion.Claims(TokenCacheHelper.GetAccounts().AccessToken);
            Assert.Equal("ana.gomez@demo.test", claims["email"]);
            Assert.Equal("LIC-DEMO-0001", claims["extension_LicenseCode"]);

            Assert.Equal(TokenCacheHelper.GetAccounts().AccessToken, OtroProceso());
        }

        /// <summary>The access token that TokenCacheHelper.GetAccounts gives in a new process, from the cache file.</summary>
        static string OtroProceso()
        {
            var salida = AppDomain.CurrentDomain.BaseDirectory;
            var exe = Path.Combine(salida, "CuentaEnCache.exe");
            var fuente = "class P { static void Main() { var t = System.Reflection.Assembly.LoadFrom(\"ConectorMP.exe\").GetType(\"ConectorMP.Helpers.TokenCacheHelper\");" +
                " var r = t.GetMethod(\"GetAccounts\").Invoke(null, null); System.Console.Write(r == null ? \"null\" : r.GetType().GetProperty(\"AccessToken\").GetValue(r)); } }";
            var resultado = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, fuente);
            Assert.Empty(resultado.Errors);
            var proceso = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = salida, UseShellExecute = false, RedirectStandardOutput = true });
            var texto = proceso.StandardOutput.ReadToEnd();
            proceso.WaitForExit();
            return texto;
        }
    }
}
