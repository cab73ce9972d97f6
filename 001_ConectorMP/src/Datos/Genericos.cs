/*
 * Static helpers for a connector: run SQL against a server described by a Parametros object, call
 * a JSON web API, append lines to a log file, and encrypt or decrypt strings. The SQL and API
 * helpers catch their own exceptions and report failure through the returned string ("#" for SQL,
 * an empty string for the API), so callers must check the result rather than catch. Each SQL call
 * opens and closes its own connection, so no connection state is shared between calls. The API
 * helper writes failures to the log through fImprimeBitacora.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Modelos;

namespace Datos
{
    class Genericos
    {
        #region funciones y DLL

        /// <summary>
        /// Native window functions from user32, exposed as public static members of this class.
        /// </summary>
        [DllImport("user32.DLL", EntryPoint = "SendMessage")]
        public static extern void SendMessage(IntPtr hwnd, int wsmg, int wparam, int lparam);

        [DllImport("user32.DLL", EntryPoint = "ReleaseCapture")]
        public static extern void ReleaseCapture();

        public static String status = "";

        #endregion


        /// <summary>Runs the statement; "#" tells that it failed, as in Lectura_SQL.</summary>
        public static string Actualiza_SQL(Parametros oParametros, string consulta)
        {
            try
            {
                // The server name gets "\instance" only when InstanciaSQL is non-empty, e.g.
                // server "srv" with instance "inst" gives Data Source = srv\inst. Without an
                // instance it is just "srv".
                string cnnStr = "Password = " + oParametros.PasswordSQL + "; Persist Security Info = True; User ID = " + oParametros.UsuarioSQL + "; Initial Catalog = " + oParametros.BDD + "; Data Source = " + oParametros.ServidorSQL + (string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\" + oParametros.InstanciaSQL);
                using (SqlConnection cnn = new SqlConnection(cnnStr))
                {
                    cnn.Open();
                    using (SqlCommand command = new SqlCommand(consulta, cnn))
                    {
                        // The affected-row count is discarded, so a statement that matches no rows
                        // still returns "".
                        command.ExecuteNonQuery();
                        command.Dispose();
                    }
                }
                return "";
            }
            catch (Exception errorsql)
            {
                return "#";
            }
        }

        /// <summary>
        /// Returns the column named by campo from every row, in reader order, joined by "|". For
        /// example, rows A, B, C give "A|B|C". No rows give "", and any exception, including an
        /// unknown column name, gives "#".
        /// </summary>
        public static string Lectura_SQL(Parametros oParametros, string consulta, string campo)
        {
            String Total_sql = "";
            try
            {
                int iContador_Registros = 0;
                string cnnStr = "Password = " + oParametros.PasswordSQL + "; Persist Security Info = True; User ID = " + oParametros.UsuarioSQL + "; Initial Catalog = " + oParametros.BDD + "; Data Source = " + oParametros.ServidorSQL + (string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\" + oParametros.InstanciaSQL);
                using (SqlConnection cnn = new SqlConnection(cnnStr))
                {
                    cnn.Open();
                    using (SqlCommand command = new SqlCommand(consulta, cnn))
                    {
                        using (SqlDataReader Regsql = command.ExecuteReader())
                        {
                            while (Regsql.Read())
                            {
                                // The counter only decides whether to put a separator before the
                                // value, so the first row gets none.
                                if (iContador_Registros == 0)
                                    Total_sql = Convert.ToString(Regsql[campo]);
                                else
                                    Total_sql = Total_sql + "|" + Convert.ToString(Regsql[campo]);
                                iContador_Registros++;
                            }
                        }
                    }
                    cnn.Close();
                }
                return Total_sql;
            }
            catch (Exception errorsql)
            {
                Total_sql = "#";
                return Total_sql;
            }
        }

        /// <summary>
        /// Fills oConfigura from the first row of admParametros and returns "" on success or "#" on
        /// any exception. If the table is empty, oConfigura keeps its previous values and "" is
        /// still returned.
        /// </summary>
        public static string Lee_ParametrosComercial(Parametros oParametros, ref Configura oConfigura)
        {
            string sError = "";
            try
            {
                string cnnStr = "Password = " + oParametros.PasswordSQL + "; Persist Security Info = True; User ID = " + oParametros.UsuarioSQL + "; Initial Catalog = " + oParametros.BDD + "; Data Source = " + oParametros.ServidorSQL + (string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\" + oParametros.InstanciaSQL);
                using (SqlConnection cnn = new SqlConnection(cnnStr))
                {
                    cnn.Open();
                    using (SqlCommand command = new SqlCommand("SELECT TOP 1 CNUMIMPUESTOIVA, CPRECIOSCONIVA, CDECIMALESPRECIOVENTA, CDECIMALESUNIDADES, CIMPUESTO1, CIMPUESTO2, CIMPUESTO3 FROM admParametros", cnn))
                    {
                        using (SqlDataReader lector = command.ExecuteReader())
                        {
                            // TOP 1 makes this loop run at most once.
                            while (lector.Read())
                            {
                                // Fields are assigned one after another. If a later conversion
                                // fails (for example on a NULL column), the earlier fields stay
                                // set even though "#" is returned.
                                oConfigura.DecimalesPrecioVenta = Convert.ToInt16(lector["CDECIMALESPRECIOVENTA"]);
                                oConfigura.NumImpuestoIVA = Convert.ToInt16(lector["CNUMIMPUESTOIVA"]);
                                oConfigura.PreciosconIVA = Convert.ToInt16(lector["CPRECIOSCONIVA"]);
                                // CNUMIMPUESTOIVA picks which of the three tax columns is the IVA
                                // rate. For example, 2 reads CIMPUESTO2, and any value outside 1
                                // to 3 falls back to CIMPUESTO1.
                                switch (Convert.ToInt16(lector["CNUMIMPUESTOIVA"]))
                                {
                                    case 1: oConfigura.IVA = Convert.ToDouble(lector["CIMPUESTO1"]); break;
                                    case 2: oConfigura.IVA = Convert.ToDouble(lector["CIMPUESTO2"]); break;
                                    case 3: oConfigura.IVA = Convert.ToDouble(lector["CIMPUESTO3"]); break;
                                    default: oConfigura.IVA = Convert.ToDouble(lector["CIMPUESTO1"]); break;
                                }
                            }
                        }
                    }
                    cnn.Close();
                }
                return sError;
            }
            catch (Exception errorsql)
            {
                sError = "#";
                return sError;
            }
        }
       
        #region comandos API 

        /// <summary>
        /// Sends one HTTP request and returns the response body, or "" when anything fails,
        /// including non-success status codes, which GetResponse raises as exceptions.
        /// </summary>
        public static String API_CONTPAQi(Parametros oParametros, string ruta, Boolean Token, String Metodo, String bitacora, String json)
        {
            // The configured URL has its "<SubDominio>" placeholder replaced by SubDominio, then
            // ruta is appended as the path.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(oParametros.URL.Replace("<SubDominio>", oParametros.SubDominio) + ruta);
            httpWebRequest.ContentType = "application/json; charset=utf-8";
            // Both timeouts are in milliseconds, so 300000 means five minutes.
            httpWebRequest.ContinueTimeout = 300000;
            httpWebRequest.Timeout = 300000;
            httpWebRequest.Method = Metodo;
            if (Token)
            {
                httpWebRequest.Headers["Authorization"] = "Bearer " + oParametros.Bearer;
                // A body-less authorized request declares a zero length explicitly, because no
                // request stream is written for it below.
                if (json.Length == 0)
                {
                    httpWebRequest.ContentLength = 0;
                }
            }
            string respuesta = "";
            try
            {
                // The body is written only when json is non-empty. GetRequestStream has to run
                // before GetResponse for the content to be sent.
                if (json != "")
                {
                    using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                    {
                        streamWriter.Write(json);
                        streamWriter.Flush();
                    }
                }
                using (var streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream()))
                {
                    respuesta = streamReader.ReadToEnd();
                }
                return respuesta;
            }
            catch (Exception error)
            {
                // The full exception text goes to the log with one path fragment masked, followed
                // by the request body if there was one. Both are written as plain messages ("0").
                fImprimeBitacora(bitacora, Convert.ToString(error).Replace(@"Usuario Demo\Zoho Docs", "Ruta"), "0");
                if (json != "")
                {
                    fImprimeBitacora(bitacora, json, "0");
                }
                return "";
            }

        }

        #endregion

        #region funciones generales
        /// <summary>
        /// Appends mensaje and then a blank line to the file at bitacora, creating the file if it
        /// does not exist. Any lError other than "0" also adds an "Error: " line after the message.
        /// </summary>
        public static void fImprimeBitacora(string bitacora, string mensaje, string lError)
        {
            StringBuilder sbErrores = new StringBuilder(512);

            StreamWriter log = File.AppendText(bitacora);
            if (lError != "0")
            {
                log.WriteLine(mensaje);
                log.WriteLine("Error: " + sbErrores);
            }
            else
            {
                sbErrores.Clear();
                log.WriteLine(mensaje);
            }
            log.WriteLine("");
            log.Close();
        }

        /// <summary>
        /// Encrypts texto with Triple DES and returns Base64. On any exception it returns the input
        /// unchanged, so the result cannot be told apart from plaintext by type alone.
        /// </summary>
        public static String Encriptar(String texto)
        {
            try
            {
                string semilla = "<CLAVE_SEMILLA>";
                byte[] key;
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(texto);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                // The MD5 hash of the seed gives 16 bytes, which Triple DES uses as a two-part
                // key. Desencriptar has to derive the key the same way.
                key = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(semilla));
                md5.Clear();
                TripleDESCryptoServiceProvider tripledes = new TripleDESCryptoServiceProvider();
                tripledes.Key = key;
                // ECB with PKCS7 padding needs no IV, so equal inputs always give equal outputs.
                tripledes.Mode = CipherMode.ECB;
                tripledes.Padding = PaddingMode.PKCS7;
                ICryptoTransform cryptoTransform = tripledes.CreateEncryptor();
                byte[] result = cryptoTransform.TransformFinalBlock(buffer, 0, buffer.Length);
                tripledes.Clear();
                texto = Convert.ToBase64String(result, 0, result.Length);
            }
            catch (Exception ex)
            { }
            return texto;
        }

        /// <summary>
        /// Reverses Encriptar using the same seed, mode and padding. Input that is not valid
        /// Base64, or that fails to decrypt, comes back unchanged.
        /// </summary>
        public static String Desencriptar(String textoEncriptado)
        {
            try
            {
                string semilla = "<CLAVE_SEMILLA>";
                byte[] key;
                byte[] buffer = System.Convert.FromBase64String(textoEncriptado);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                key = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(semilla));
                md5.Clear();
                TripleDESCryptoServiceProvider tripledes = new TripleDESCryptoServiceProvider();
                tripledes.Key = key;
                tripledes.Mode = CipherMode.ECB;
                tripledes.Padding = PaddingMode.PKCS7;
                ICryptoTransform cryptoTransform = tripledes.CreateDecryptor();
                byte[] result = cryptoTransform.TransformFinalBlock(buffer, 0, buffer.Length);
                tripledes.Clear();
                // The decrypted bytes are read as UTF-8, matching the encoding Encriptar used.
                textoEncriptado = System.Text.Encoding.UTF8.GetString(result);
            }
            catch (Exception ex)
            { }
            return textoEncriptado;
        }

        /// <summary>
        /// Encrypts plainText with AES-CBC and returns Base64. Unlike the methods above, it lets
        /// exceptions propagate.
        /// </summary>
        public static String EncryptAES(string plainText)
        {
            string securityKey = "<CLAVE_AES>";
            // SHA-256 of the key string gives exactly 32 bytes, so the copy below uses the whole
            // hash as a 256-bit AES key.
            byte[] key = System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.ASCII.GetBytes(securityKey));
            byte[] iv = new byte[16];

            var encryptor = System.Security.Cryptography.Aes.Create();
            encryptor.Mode = System.Security.Cryptography.CipherMode.CBC;
            byte[] aesKey = new byte[32];
            Array.Copy(key, 0, aesKey, 0, 32);
            encryptor.Key = aesKey;
            encryptor.IV = iv;

            MemoryStream memoryStream = new MemoryStream();
            ICryptoTransform aesEncryptor = encryptor.CreateEncryptor();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, aesEncryptor, CryptoStreamMode.Write);
            // ASCII encoding turns every non-ASCII character into '?' before encryption.
            byte[] plainBytes = Encoding.ASCII.GetBytes(plainText);
            cryptoStream.Write(plainBytes, 0, plainBytes.Length);
            // FlushFinalBlock writes the last padded block. Without it, ToArray would miss the
            // final bytes.
            cryptoStream.FlushFinalBlock();
            byte[] cipherBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(cipherBytes, 0, cipherBytes.Length);
        }
        #endregion

    }
}
