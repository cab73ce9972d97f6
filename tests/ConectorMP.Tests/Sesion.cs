using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using ConectorMP.Helpers;
using Microsoft.Identity.Client;

namespace ConectorMP.Tests
{
    /// <summary>Signs in as the main window's sign-in button does, through the sign-in and browser stand-ins.</summary>
    static class Sesion
    {
        static Sesion()
        {
            Empresa.JuntoAlEjecutable();
        }

        public static void Inicia()
        {
            LoginFenreto.PublicClientApp.AcquireTokenInteractive(LoginFenreto.ApiScopes).WithUseEmbeddedWebView(false)
                .ExecuteAsync().GetAwaiter().GetResult();
        }

        public static void Cierra()
        {
            var app = LoginFenreto.PublicClientApp;
            foreach (var cuenta in app.GetAccountsAsync().Result.ToList())
                app.RemoveAsync(cuenta).Wait();
            File.Delete(TokenCacheHelper.CacheFilePath);
        }

        /// <summary>Runs the action, closing each message box it shows; gives how many it showed.</summary>
        public static List<string> CierraMensajes(System.Action accion)
        {
            var mensajes = new List<string>();
            var reloj = new System.Windows.Forms.Timer { Interval = 300 };
            reloj.Tick += (s, e) =>
            {
                foreach (var forma in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                {
                    mensajes.Add(forma.GetType().Name);
                    forma.Close();
                }
            };
            reloj.Start();
            try { accion(); }
            finally { reloj.Stop(); }
            return mensajes;
        }

        public static Dictionary<string, string> Claims(string token)
        {
            return new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.ToDictionary(c => c.Type, c => c.Value);
        }
    }
}
