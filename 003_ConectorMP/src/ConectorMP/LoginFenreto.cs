/*
 * Loads sign-in settings from a remote API and builds one shared MSAL public client configured for
 * an Azure AD B2C authority. The static constructor runs once, on first use of the type. It sets
 * the log path, then calls GetSettingFenreto. That method reads Parametros.json, logs in to get a
 * bearer token, fetches the settings and fills the static tenant, policy, scope and authority
 * fields. After that, the constructor builds PublicClientApp from those fields and binds its user
 * token cache. Any exception there is shown to the user and leaves PublicClientApp null. The form
 * itself has no controls.
 */
namespace ConectorMP
{
    using MarketplaceSchemas.Login;
    using ConectorMP.Datos;
    using ConectorMP.Helpers;
    using ConectorMP.Modelos;
    using ConectorMP.Modelos.Setting;
    using Microsoft.Identity.Client;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;


    public class LoginFenreto : Form
    {


        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Log file path passed to every API call and fImprimeBitacora call in this class. It must
        /// be set before GetSettingFenreto runs.
        /// </summary>
        private static string bitacora = string.Empty;

        private static string TenantName = string.Empty;

        private static string TenantId = string.Empty;

        private static string ClientId = string.Empty;

        private static string RedirectUri = string.Empty;

        public static string PolicySignUpSignIn = string.Empty;

        public static string PolicyEditProfile = string.Empty;

        public static string PolicyResetPassword = string.Empty;

        /// <summary>
        /// Fixed at three slots, which GetSettingFenreto fills from the first three comma-separated
        /// scopes.
        /// </summary>
        public static string[] ApiScopes = new string[3];

        /// <summary>
        /// Static field initializers run in textual order before the static constructor body. These
        /// authority values are built from the still-empty tenant and policy fields, and only
        /// GetSettingFenreto gives them real values.
        /// </summary>
        private static string AuthorityBase = "https://" + TenantName + "/tfp/" + TenantId + "/";

        public static string AuthoritySignUpSignIn = AuthorityBase + PolicySignUpSignIn;

        public static string AuthorityEditProfile = AuthorityBase + PolicyEditProfile;

        public static string AuthorityResetPassword = AuthorityBase + PolicyResetPassword;

        static LoginFenreto()
        {
            try
            {
                // A new log file is named after each process start time, e.g.
                // "BitacoraLoginFenretoConector 05_03_2024_143012.txt".
                bitacora = Application.StartupPath + @"\Bitacora\BitacoraLoginFenretoConector " + DateTime.Now.ToString("dd_MM_yyyy_HHmmss") + ".txt";
                // Must run before Build, because ClientId, RedirectUri and AuthoritySignUpSignIn
                // only get their values here.
                GetSettingFenreto();
                PublicClientApp =
                    PublicClientApplicationBuilder.Create(ClientId).WithB2CAuthority(AuthoritySignUpSignIn).WithRedirectUri(RedirectUri)
                          .WithLogging(null, LogLevel.Error, true)
                          .Build();

                TokenCacheHelper.Bind(PublicClientApp.UserTokenCache);
            }
            catch (Exception)
            {
                MessageBox.Show("Ha surgido un error en los servicios o en la conectividad. Te aconsejamos verificar tu conexión a Internet y la configuración correspondiente.");
            }
        }

        public LoginFenreto()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "LoginFenreto";

        }

        /// <summary>
        /// Assigned only in the static constructor.
        /// </summary>
        public static IPublicClientApplication PublicClientApp { get; private set; }

        public static void GetSettingFenreto()
        {
            var postDataString = string.Empty;

            var respuestaAutorizacion = string.Empty;

            // Request body for "authorizations-external", built by concatenating the Defaults
            // values into JSON text.
            postDataString = "{\"userName\":\"" + Defaults.userName + "\",";
            postDataString = postDataString + "\"password\":\"" + Defaults.password + "\"  }";


            LoginResponse respuestaLogin;
            Setting[] Respuesta;
            Parametros oParametros = new Parametros();

            // A missing or unreadable file throws here, and the static constructor catches it.
            using (StreamReader file = File.OpenText(Application.StartupPath + @"\Parametros\Parametros.json"))
            {
                oParametros = JsonConvert.DeserializeObject<Parametros>(file.ReadToEnd());
            }
            oParametros.URL = oParametros.URL.GetUrl(true);
            respuestaAutorizacion = Genericos.API_CONTPAQi(oParametros, "authorizations-external", false, "POST", bitacora, postDataString);

            // An empty response is treated as a connection failure: it is logged and then thrown.
            if (respuestaAutorizacion == "")
            {

                Genericos.fImprimeBitacora(bitacora, "No fue posible conectarse al API", "0");
                throw new Exception("No fue posible conectarse al API");
            }

            respuestaLogin = JsonConvert.DeserializeObject<LoginResponse>(respuestaAutorizacion);
            // Status must equal "success" exactly; the status and description are logged before
            // the throw.
            if (respuestaLogin.Status != "success")
            {
                Genericos.fImprimeBitacora(bitacora, "Error al generar token", "0");
                Genericos.fImprimeBitacora(bitacora, respuestaLogin.Status, "0");
                Genericos.fImprimeBitacora(bitacora, respuestaLogin.Description, "0");
                throw new Exception("Error al generar token");
            }
            // Stored before the settings request, which is the call made with true as its third
            // argument.
            oParametros.Bearer = respuestaLogin.TokenBearer;

            Respuesta = JsonConvert.DeserializeObject<Setting[]>(Genericos.API_CONTPAQi(oParametros, "GetSettingFenreto", true, "GET", bitacora, ""));


            // Each setting is found by exact Name. If one is missing, FirstOrDefault returns null
            // and reading Value throws.
            var Scopes = Respuesta.Where(x => x.Name == "wopencoresettings.inubeapiscopes").FirstOrDefault().Value;

            // At least three entries are needed, and any beyond three are ignored. Parts are not
            // trimmed, so "a, b,c" gives "a", " b", "c".
            string[] listaScopes = Scopes.Split(',');

            ApiScopes[0] = listaScopes[0];
            ApiScopes[1] = listaScopes[1];
            ApiScopes[2] = listaScopes[2];

            PolicyResetPassword = Respuesta.Where(x => x.Name == "wopencoresettings.inubepolicyresetpassword").FirstOrDefault().Value;
            PolicyEditProfile = Respuesta.Where(x => x.Name == "wopencoresettings.inubepolicyeditprofile").FirstOrDefault().Value;
            PolicySignUpSignIn = Respuesta.Where(x => x.Name == "wopencoresettings.inubepolicysignupsignin").FirstOrDefault().Value;
            RedirectUri = Respuesta.Where(x => x.Name == "wopencoresettings.inuberedirecturi").FirstOrDefault().Value;
            ClientId = Respuesta.Where(x => x.Name == "wopencoresettings.inubeclientid").FirstOrDefault().Value;
            TenantId = Respuesta.Where(x => x.Name == "wopencoresettings.inubetenantid").FirstOrDefault().Value;
            TenantName = Respuesta.Where(x => x.Name == "wopencoresettings.inubetenantname").FirstOrDefault().Value;

            AuthorityBase = "https://" + TenantName + "/tfp/" + TenantId + "/";

            AuthoritySignUpSignIn = AuthorityBase + PolicySignUpSignIn;
            AuthorityEditProfile = AuthorityBase + PolicyEditProfile;
            AuthorityResetPassword = AuthorityBase + PolicyResetPassword;
        }
    }
}
