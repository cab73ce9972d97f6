/*
 * Connects a local SQL Server company database with a remote order web service and logs each
 * outcome to a text file. The SQL helpers build their connection string from Parametros and return
 * "#" when anything fails. Lectura_WEB takes the cached sign-in token and sends its email and
 * license claims through API_CONTPAQi to get a bearer token. It stores that token in
 * oParametros.Bearer and then downloads orders. ActualizaEcommerce reuses that Bearer to report
 * each document back, so Lectura_WEB has to succeed first in the same session. Every message goes
 * through fImprimeBitacora.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using ConectorMP.Modelos;
using System.Data.SqlClient;
using MarketplaceSchemas;
using ConectorMP.Helpers;
using MarketplaceSchemas.Login;
using MarketplaceSchemas.Order;
using MarketplaceSchemas.CFDI;
using Microsoft.IdentityModel.Tokens;
using System.IO;

namespace ConectorMP.Datos
{
    class Genericos
    {
        public static string status = "";

        /// <summary>
        /// ReleaseCapture from user32 ends the mouse capture held by the calling thread;
        /// SendMessage delivers a message to the window handle given.
        /// </summary>
        [DllImport("user32.DLL", EntryPoint = "ReleaseCapture")]
        public static extern void ReleaseCapture();
        [DllImport("user32.DLL", EntryPoint = "SendMessage")]
        public static extern void SendMessage(System.IntPtr hwnd, int wsmg, int wparam, int lparam);
        /// <summary>Runs the statement; "#" tells that it failed, as in Lectura_SQL.</summary>
        public static string Actualiza_SQL(Parametros oParametros, string consulta)
        {
            // Every exception, whether from connecting, parsing the statement or a constraint, is
            // turned into "#" and its detail is lost. Success returns an empty string no matter
            // how many rows were affected.
            try
            {
                string _connectionString = CrearConnectionString(oParametros);

                using (var connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    using (var commandSql = new SqlCommand(consulta, connection))
                    {
                        commandSql.ExecuteNonQuery();
                        commandSql.Dispose();
                    }
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return "#";
            }
        }
        /// <summary>
        /// Joins the named column of every row with " ," after removing all spaces from each value.
        /// For example, rows "A 1" and "B2" give "A1 ,B2". No rows gives an empty string, and any
        /// failure, including a column name the reader lacks, gives "#".
        /// </summary>
        public static string Lectura_SQL(Parametros oParametros, string consulta, string campo)
        {
            string campos = string.Empty;
            try
            {
                int i = 0;
                using (var connection = new SqlConnection(CrearConnectionString(oParametros)))
                {
                    connection.Open();

                    using (var commandSql = new SqlCommand(consulta, connection))
                    {
                        using (var readerSql = commandSql.ExecuteReader())
                        {
                            while (readerSql.Read())
                            {
                                // The counter only tells whether this is the first row, so the
                                // result never starts with a separator.
                                if (i == 0)
                                {
                                    campos = Convert.ToString(readerSql[campo]).Replace(" ", "");
                                }
                                else
                                {
                                    campos = campos + " ," + Convert.ToString(readerSql[campo]).Replace(" ", "");
                                }
                                i++;
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception)
            {
                campos = "#";
            }
            return campos;
        }
        /// <summary>
        /// Copies the single admParametros row into oConfigura and returns "" on success or "#" on
        /// failure. An empty table skips the loop, leaves oConfigura untouched and still returns
        /// "".
        /// </summary>
        public static string Lee_ParametrosComercial(Parametros oParametros, ref Configura oConfigura)
        {
            string sError = string.Empty;

            try
            {
                string _connectionString = CrearConnectionString(oParametros);

                using (var connection = new SqlConnection(_connectionString))
                {
                    connection.Open();

                    using (var commandSql = new SqlCommand("SELECT TOP 1 CNUMIMPUESTOIVA, CPRECIOSCONIVA, CDECIMALESPRECIOVENTA, CDECIMALESUNIDADES, CRFCEMPRESA FROM admParametros", connection))
                    {
                        using (var readerSql = commandSql.ExecuteReader())
                        {
                            while (readerSql.Read())
                            {
                                // Convert.ToInt16 throws on a DBNull column, which the catch turns
                                // into "#". Any fields assigned before that keep their new values.
                                oConfigura.DecimalesPrecioVenta = Convert.ToInt16(readerSql["CDECIMALESPRECIOVENTA"]);
                                oConfigura.NumImpuestoIVA = Convert.ToInt16(readerSql["CNUMIMPUESTOIVA"]);
                                oConfigura.DecimalesUnidades = Convert.ToInt16(readerSql["CDECIMALESUNIDADES"]);
                                oConfigura.PreciosconIVA = Convert.ToInt16(readerSql["CPRECIOSCONIVA"]);
                                oConfigura.RFCEmisor = readerSql["CRFCEMPRESA"].ToString();
                            }
                        }
                    }
                    connection.Close();
                }
            }
            catch (Exception)
            {
                sError = "#";
            }
            return sError;
        }
        /// <summary>
        /// tipo 1 downloads "orders" and any other value downloads "cfdi-orders". A missing
        /// sign-in, a failed login or an empty response each return the empty array created below,
        /// never null from those paths.
        /// </summary>
        public static OrderModel[] Lectura_WEB(Parametros oParametros, Configura oConfigura, string bitacoraProceso, int tipo)
        {
            var credenciales = string.Empty;
            string Json_ecommerce = string.Empty;

            OrderModel[] oListado = new OrderModel[0];

            // Without a cached account, the method writes to the log, shows a modal message box
            // and stops before any network call.
            var account = TokenCacheHelper.GetAccounts();
            if (account == null)
            {
                fImprimeBitacora(bitacoraProceso, "Es necesario iniciar sesión para continuar.", "0");
                MessageBox.Show("Es necesario iniciar sesión para continuar.");
                return oListado;
            }
            var _accessToken = account.AccessToken;
            // ReadToken only parses the JWT and does not validate it. Only the email and
            // extension_LicenseCode claims are read, and FirstOrDefault yields null when one is
            // absent.
            var token = new JwtSecurityTokenHandler().ReadToken(_accessToken) as JwtSecurityToken;
            var email = token.Claims.Where(x => x.Type == "email").Select(x => x.Value).FirstOrDefault();
            var licenseCode = token.Claims.Where(x => x.Type == "extension_LicenseCode").Select(x => x.Value).FirstOrDefault();
            // When ENCRIPTA is 0, both claims go into the body as they are. Any other value
            // replaces each claim with the Base64 output of EncryptAES.
            if (oConfigura.ENCRIPTA == 0)
            {
                credenciales = "{\"email\":\"" + email + "\",";
                credenciales = credenciales + "\"licenseCode\":\"" + licenseCode + "\"  }";
            }
            else
            {
                credenciales = "{\"email\":\"" + EncryptAES(email) + "\",";
                credenciales = credenciales + "\"licenseCode\":\"" + EncryptAES(licenseCode) + "\"  }";
            }

            // Token is false, so the login call sends no Authorization header. API_CONTPAQi has
            // already logged the cause when it returns "".
            Json_ecommerce = API_CONTPAQi(oParametros, "authorizations-fenreto", false, "POST", bitacoraProceso, credenciales);

            if (Json_ecommerce == "")
            {
                fImprimeBitacora(bitacoraProceso, "No fue posible conectarse a la tienda", "0");
                return oListado;
            }

            LoginResponse responseJson = Newtonsoft.Json.JsonConvert.DeserializeObject<LoginResponse>(Json_ecommerce);

            if (responseJson.Status != "success")
            {
                fImprimeBitacora(bitacoraProceso, "Error al generar token", "0");
                fImprimeBitacora(bitacoraProceso, responseJson.Status, "0");
                fImprimeBitacora(bitacoraProceso, responseJson.Description, "0");
                return oListado;
            }

            // The bearer is written into the shared oParametros, which is how the download below
            // and later ActualizaEcommerce calls authenticate.
            oParametros.Bearer = responseJson.TokenBearer;

            if (tipo == 1)
            {
                Json_ecommerce = API_CONTPAQi(oParametros, "orders", true, "GET", bitacoraProceso, "");
            }
            else
            {
                Json_ecommerce = API_CONTPAQi(oParametros, "cfdi-orders", true, "GET", bitacoraProceso, "");
            }
            if (string.IsNullOrEmpty(Json_ecommerce))
            {
                return oListado;
            }

            oListado = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderModel[]>(Json_ecommerce);

            return oListado;
        }

        /// <summary>
        /// Builds the address by replacing "&lt;SubDominio&gt;" in oParametros.URL with SubDominio
        /// and appending ruta. For example, "base/&lt;SubDominio&gt;/" with "abc" and "orders"
        /// gives "base/abc/orders". Returns the response body, or "" after logging on any failure.
        /// </summary>
        public static string API_CONTPAQi(Parametros oParametros, string ruta, Boolean Token, string Metodo, string bitacora, string json)
        {
            HttpWebRequest wRequest = (HttpWebRequest)WebRequest.Create(oParametros.URL.Replace("<SubDominio>", oParametros.SubDominio) + ruta);

            wRequest.ContentType = "application/json; charset=utf-8";
            wRequest.Method = Metodo;
            // ContinueTimeout (7000 ms) limits the wait for a 100-Continue reply. Timeout (20000
            // ms) limits the whole request.
            wRequest.ContinueTimeout = 7000;
            wRequest.Timeout = 20000;
            wRequest.Headers.Add("Version", Application.ProductVersion);
            if (Token)
            {
                wRequest.Headers["Authorization"] = "Bearer " + oParametros.Bearer;

                // Only authorized requests without a body declare a zero Content-Length; the login
                // POST writes its body instead.
                if (json.Length == 0)
                {
                    wRequest.ContentLength = 0;
                }
            }

            var resultBody = string.Empty;
            try
            {
                // Writing the body happens inside the outer try, so a failure to open the request
                // stream is logged by the outer catch.
                if (json != "")
                {
                    using (var postStreamWriter = new StreamWriter(wRequest.GetRequestStream()))
                    {
                        postStreamWriter.Write(json);
                        postStreamWriter.Flush();
                    }
                }
                try
                {
                    using (var streamReader = new StreamReader(wRequest.GetResponse().GetResponseStream()))
                    {
                        resultBody = streamReader.ReadToEnd();
                    }
                    return resultBody;
                }
                catch (WebException ex)
                {
                    using (var stream = ex.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        var serverResponse = reader.ReadToEnd();
                        fImprimeBitacora(bitacora, serverResponse.Replace("Juan Perez\\Zoho Docs", "Ruta"), "0");
                    }
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                fImprimeBitacora(bitacora, Convert.ToString(ex).Replace("Juan Perez\\Zoho Docs", "Ruta"), "0");
                return "";
            }
        }
        /// <summary>
        /// tipo 0 publishes the invoice data to "cfdi-orders/update"; any other value marks the
        /// order done through "orders/processed". Error is set to "0" on success or "99999" on
        /// failure, and the same oDocumentos is returned.
        /// </summary>
        public static Modelos.Documentos ActualizaEcommerce(Parametros oParametros, Modelos.Documentos oDocumentos, Configura oConfigura, int tipo, string bitacora)
        {
           
            StringBuilder uuid = new StringBuilder(256);
            StringBuilder cRFCReceptor = new StringBuilder();
            OrderCFDIRequest request = new OrderCFDIRequest();
            OrderUpdateRequest requestUpdate = new OrderUpdateRequest();
            if (tipo == 0)
            {
              
              
                // Reads cRFC from whichever document the SDK currently has open, so the caller
                // must position it before this call.
                SDK_Comercial.fLeeDatoDocumento("cRFC", cRFCReceptor, 3000);

                oDocumentos.RFCReceptor = cRFCReceptor.ToString();

                request.RFCEmisor = oConfigura.RFCEmisor;
                request.RFCReceptor = oDocumentos.RFCReceptor;
                request.Publish = true;
                request.OrderId = Convert.ToInt32(oDocumentos.ID);
                request.Invoice = oDocumentos.Folio;
                request.Serie = oDocumentos.Serie;
                request.DateEndPublish = DateTime.Now;
                // Unless Timbrar is "1", the request keeps this fixed UUID and carries no XML.
                request.UUID = "00000000-0000-0000-0000-000000000000";
                if (oParametros.Timbrar == "1")
                {
                    // The stamped XML is expected at DirectorioEmpresa\XML_SDK\ followed by Serie
                    // and Folio. For example, Serie "A" and Folio "15" give ...\XML_SDK\A15.xml.
                    // ReadAllText throws if the file is absent, and the exception reaches the
                    // caller.
                    oDocumentos.xML = $@"{oParametros.DirectorioEmpresa}\XML_SDK\{oDocumentos.Serie}{oDocumentos.Folio}.xml";
                    SDK_Comercial.fDocumentoUUID(oParametros.Factura, oDocumentos.Serie, Convert.ToDouble(oDocumentos.Folio), uuid);
                    oDocumentos.UUID = uuid.ToString();
                    request.UUID = oDocumentos.UUID;
                    request.XML = File.ReadAllText(oDocumentos.xML);
                }
                var json = new StringContent(JsonConvert.SerializeObject(request), System.Text.Encoding.UTF8, "application/json");
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oParametros.Bearer);
                    string URLAction = oParametros.URL.Replace("<SubDominio>", oParametros.SubDominio) + "cfdi-orders/update";
                    // The call blocks on Result, so a network failure surfaces to the caller as an
                    // AggregateException rather than being logged here.
                    string result = client.PutAsync(URLAction, json).Result.Content.ReadAsStringAsync().Result;
                    // An error may come with an empty or non-JSON body, which is logged as it came.
                    OrderCFDIResponse info = null;
                    try { info = Newtonsoft.Json.JsonConvert.DeserializeObject<OrderCFDIResponse>(result); } catch (JsonException) { }
                    if (info == null || !info.IsSuccess)
                    {
                        fImprimeBitacora(bitacora, "No fue posible sincronizar el Dramelin " + (info == null ? result : info.Message), "0");
                        oDocumentos.Error = "99999";
                    }
                    else
                    {
                        fImprimeBitacora(bitacora, "El documento " + oDocumentos.Serie + oDocumentos.Folio + " fue sincronizado con la Orden " + oDocumentos.ID.ToString(), "0");
                        oDocumentos.Error = "0";
                    }

                }

            }
            else
            {


                // The endpoint takes a list, but this call always sends a one-element list holding
                // this document's order ID.
                requestUpdate.OrderIdList = new string[] { oDocumentos.ID };
                var json = new StringContent(JsonConvert.SerializeObject(requestUpdate), System.Text.Encoding.UTF8, "application/json");

                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oParametros.Bearer);
                    string URLAction = oParametros.URL.Replace("<SubDominio>", oParametros.SubDominio) + "orders/processed";
                    string result = client.PutAsync(URLAction, json).Result.Content.ReadAsStringAsync().Result;
                    dynamic info = null;
                    try { info = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(result); } catch (JsonException) { }
                    // Success requires a parsed body whose actionSuccess is present and true;
                    // anything else is recorded as failure.
                    if (info == null || info.actionSuccess == null || !info.actionSuccess.Value)
                    {
                        fImprimeBitacora(bitacora, "No fue posible sincronizar el Dramelin " + (info == null ? result : info.Message), "0");
                        oDocumentos.Error = "99999";
                    }
                    else
                    {
                        fImprimeBitacora(bitacora, "El documento " + oDocumentos.Serie + oDocumentos.Folio + " fue sincronizado con la Orden " + oDocumentos.ID.ToString(), "0");
                        oDocumentos.Error = "0";
                    }

                }
            }

            return oDocumentos;
        }
        /// <summary>
        /// Appends the message and a blank line to the log file at bitacora. Any lError other than
        /// "0" is parsed as an SDK error number, and its text from fError (buffer of 500) is added
        /// as "Error: ...". A non-numeric lError throws FormatException, and a null path becomes
        /// "", which AppendText rejects.
        /// </summary>
        public static void fImprimeBitacora(string bitacora, string mensaje, string lError)
        {
            StringBuilder cError = new StringBuilder();

            StreamWriter log;
            log = File.AppendText(bitacora ?? "");

            if (lError != "0")
            {
                SDK_Comercial.fError(Convert.ToInt32(lError), cError, 500);
                log.WriteLine(mensaje);
                log.WriteLine("Error: " + cError);
            }
            else
            {
                cError.Clear();
                log.WriteLine(mensaje);
            }
            log.WriteLine("");
            log.Close();
        }
        /// <summary>
        /// The TripleDES key is the 16-byte MD5 hash of a fixed string, used in ECB mode with PKCS7
        /// padding, and the result is returned as Base64. For example, "abc" pads to one 8-byte
        /// block, giving 12 Base64 characters. On any exception the input comes back unchanged.
        /// </summary>
        public static string Encriptar(string texto)
        {
            //clave para encriptar datos
            try
            {
                string key = "<ENCRYPTION_KEY>";
                byte[] keyArray;
                //Cadena pasada a UTF8
                byte[] arregloTexto = Encoding.UTF8.GetBytes(texto);

                //MD5
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));

                hashmd5.Clear();

                //tripledes
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateEncryptor();

                byte[] resultado = cTransform.TransformFinalBlock(arregloTexto, 0, arregloTexto.Length);

                tdes.Clear();
                //se regresa el resultado en forma de una cadena
                texto = Convert.ToBase64String(resultado, 0, resultado.Length);
            }
            catch (Exception)
            {
            }


            return texto;
        }
        /// <summary>
        /// Reverses Encriptar with the same key derivation and mode. Text that is not valid Base64
        /// or not matching ciphertext throws inside the try, so it is returned exactly as given.
        /// </summary>
        public static string Desencriptar(string textoEncriptado)
        {
            //clave para desencriptar datos
            try
            {
                string key = "<ENCRYPTION_KEY>";
                byte[] keyArray;

                byte[] desencriptarArreglo = Convert.FromBase64String(textoEncriptado);

                //MD5
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();

                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();

                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
                tdes.Key = keyArray;
                tdes.Mode = CipherMode.ECB;
                tdes.Padding = PaddingMode.PKCS7;

                ICryptoTransform cTransform = tdes.CreateDecryptor();

                byte[] resultado = cTransform.TransformFinalBlock(desencriptarArreglo, 0, desencriptarArreglo.Length);

                tdes.Clear();
                textoEncriptado = Encoding.UTF8.GetString(resultado);

            }
            catch (Exception)
            {
            }

            return textoEncriptado;
        }

        /// <summary>
        /// The AES key is the 32-byte SHA-256 hash of a fixed secret in ASCII, so this is AES-256
        /// in CBC mode. The IV is a new 16-byte array that is never filled, so equal inputs always
        /// give equal Base64. Text is encoded as ASCII, so non-ASCII characters become '?' before
        /// encryption. With the default PKCS7 padding, a 20-character email becomes 32 bytes and 44
        /// Base64 characters.
        /// </summary>
        public static string EncryptAES(string plainText)
        {
            string sharedSecret = "<SHARED_SECRET>";
          
                using (SHA256 hash = SHA256.Create())
            {
                byte[] iv = new byte[16];
                Aes aesAlg = Aes.Create();
                aesAlg.Mode = CipherMode.CBC;
                byte[] results = new byte[32];
                Array.Copy(hash.ComputeHash(Encoding.ASCII.GetBytes(sharedSecret)), 0, results, 0, 32);
                aesAlg.Key = results;
                aesAlg.IV = iv;
                MemoryStream msEncrypt = new MemoryStream();
                ICryptoTransform encryptor = aesAlg.CreateEncryptor();
                CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                byte[] toEncryptedArray = Encoding.ASCII.GetBytes(plainText);
                csEncrypt.Write(toEncryptedArray, 0, toEncryptedArray.Length);
                csEncrypt.FlushFinalBlock();
                byte[] encryptArray = msEncrypt.ToArray();
                msEncrypt.Close();
                csEncrypt.Close();
                return Convert.ToBase64String(encryptArray, 0, encryptArray.Length);
            }
        }
        /// <summary>
        /// Uses SQL Server authentication with the user and password from Parametros. The instance
        /// is appended after a backslash only when InstanciaSQL is non-empty, so ServidorSQL "SRV"
        /// with InstanciaSQL "X" gives Data Source = SRV\X.
        /// </summary>
        private static string CrearConnectionString(Parametros oParametros)
        {
            return "Password = " + oParametros.PasswordSQL + "; Persist Security Info = True; User ID = " + oParametros.UsuarioSQL + "; Initial Catalog = " + oParametros.BDD + "; Data Source = " + oParametros.ServidorSQL + (string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\" + oParametros.InstanciaSQL);
        }
    }
}
