/*
 * String and authentication helpers. GetUrl rewrites a URL around a literal "<SubDominio>" marker,
 * and DramelinMenssage shows a message box. TokenCacheHelper keeps an MSAL token cache in a file
 * next to the running assembly, encrypted for the current Windows user. Once Bind hooks its
 * callbacks, the file is read before each cache access and rewritten after any change. GetAccounts
 * tries a silent token for the first cached account and returns null if there is none or if
 * anything fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Identity.Client;
namespace ConectorMP.Helpers

{

    public static class ExtensionsString
    {
        public static String GetUrl(this String Url, Boolean typeReturn=true)
        {
            var separador= Url.Split(new[] { $"<SubDominio>" }, StringSplitOptions.RemoveEmptyEntries);

            
            // Collapses each run of slashes into one, so "//api//v1?p=2" becomes "/api/v1?p=2".
            var url= System.Text.RegularExpressions.Regex.Replace(separador[1], @"/+", "/");
            
            if(typeReturn)
                return separador[0]+ $"<SubDominio>"+ url ; //Get Función
            else
                return url.Split(new char[] { '?' })[0]; //Get Paginación 

        }

        public static void DramelinMenssage(this string menssage, string title, MessageBoxButtons messageButtons, MessageBoxIcon boxIcon)
        {
            MessageBox.Show(menssage, title, messageButtons, boxIcon);
        }

    }



    internal static class TokenCacheHelper

   



    {
        /// <summary>
        /// For "App.exe" this gives "App.exe.msalcache.bin".
        /// </summary>
        public static readonly string CacheFilePath = Assembly.GetExecutingAssembly().Location+ ".msalcache.bin";   
        /// <summary>
        /// Serializes file reads and writes between threads of this process.
        /// </summary>
        private static readonly object FileLock = new object();

        public static void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                // DPAPI with CurrentUser scope and no extra entropy, so only the same Windows user
                // can decrypt the file.
                args.TokenCache.DeserializeMsalV3(File.Exists(CacheFilePath)
                        ? ProtectedData.Unprotect(File.ReadAllBytes(CacheFilePath), null, DataProtectionScope.CurrentUser)
                        : null);
            }
        }

        public static void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (args.HasStateChanged)
            {
                lock (FileLock)
                {
                    File.WriteAllBytes(CacheFilePath, ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, DataProtectionScope.CurrentUser));
                }
            }
        }

        internal static void Bind(ITokenCache  tokenCache)
        {
            tokenCache.SetBeforeAccess(BeforeAccessNotification);
            tokenCache.SetAfterAccess(AfterAccessNotification);

        }

        public static AuthenticationResult GetAccounts()
        {
            AuthenticationResult result = null;

            try
            {

                var app = LoginFenreto.PublicClientApp;

                // Blocks on the async call with .Result.
                var accounts = app.GetAccountsAsync(LoginFenreto.PolicySignUpSignIn).Result;

                // Only the first cached account is used.
                if (accounts.FirstOrDefault() != null)
                {
                        result = app.AcquireTokenSilent(LoginFenreto.ApiScopes, accounts.FirstOrDefault())
                                                    .ExecuteAsync().Result;

                }

                return result;
            }
            catch (Exception)
            {
                // Any failure, silent acquisition included, returns the same null as having no
                // account.
                return result;
            }
            
        }

    }
    

}
