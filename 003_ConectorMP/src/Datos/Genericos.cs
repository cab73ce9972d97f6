/*
 * Links the SDK_Comercial company database and SDK with the marketplace web API. SQL helpers build
 * their own connection string from Parametros and report failure as "#". Lectura_WEB logs in,
 * stores the bearer token in oParametros.Bearer and downloads orders. ActualizaEcommerce then
 * reuses that token to push invoice data back or to mark an order processed, so it must run after
 * a successful Lectura_WEB on the same Parametros. Every outcome worth keeping is written to a log
 * file through fImprimeBitacora, and three helpers encrypt text with fixed passphrases.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using MarketplaceSchemas.Login;
using MarketplaceSchemas.Order;
using Modelos;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;

namespace Datos
{
	/// <summary>
	/// Stateless static helpers: every method opens and disposes its own connection, request or
	/// file, so calls share nothing except the Parametros and Configura objects passed in.
	/// </summary>
	internal class Genericos
	{
		/// <summary>
		/// Win32 import that releases mouse capture; it is declared here and called from elsewhere.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern void ReleaseCapture();

		[DllImport("user32.dll")]
		public static extern void SendMessage(IntPtr hwnd, int wsmg, int wparam, int lparam);

		public static string status = "";

		/// <summary>Runs the statement; "#" tells that it failed, as in Lectura_SQL.</summary>
		public static string Actualiza_SQL(Parametros oParametros, string consulta)
		{
			try
			{
				// The Data Source is the server name, plus a backslash and the instance only when
				// InstanciaSQL is non-empty, e.g. "srv" and "SQL01" give "srv\SQL01", while "srv"
				// and "" give "srv".
				using (var sqlConnection = new SqlConnection("Password = " + oParametros.PasswordSQL +
					"; Persist Security Info = True; User ID = " + oParametros.UsuarioSQL + "; Initial Catalog = " +
					oParametros.BDD + "; Data Source = " + oParametros.ServidorSQL +
					(string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\") + oParametros.InstanciaSQL))
				{
					sqlConnection.Open();
					using (var sqlCommand = new SqlCommand(consulta, sqlConnection))
					{
						// The affected-row count is discarded, so a statement that matches no rows
						// still returns "".
						sqlCommand.ExecuteNonQuery();
						sqlCommand.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception, including a failed Open or a bad connection string, ends up here.
				return "#";
			}

			return "";
		}

		/// <summary>
		/// Reads column campo from every row the query returns and joins them with commas after
		/// removing spaces. For example, rows "A 1" and "B2" give "A1,B2", no rows give "", and any
		/// error gives "#".
		/// </summary>
		public static string Lectura_SQL(Parametros oParametros, string consulta, string campo)
		{
			var result = "";
			try
			{
				var fila = 0;
				using (var sqlConnection = new SqlConnection("Password = " + oParametros.PasswordSQL +
					"; Persist Security Info = True; User ID = " + oParametros.UsuarioSQL + "; Initial Catalog = " +
					oParametros.BDD + "; Data Source = " + oParametros.ServidorSQL +
					(string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\") + oParametros.InstanciaSQL))
				{
					sqlConnection.Open();
					using (var sqlCommand = new SqlCommand(consulta, sqlConnection))
					{
						using (var sqlDataReader = sqlCommand.ExecuteReader())
						{
							while (sqlDataReader.Read())
							{
								// The row counter only decides whether a comma goes before the
								// value.
								if (fila == 0)
								{
									result = Convert.ToString(sqlDataReader[campo]).Replace(" ", "");
								}
								else
								{
									result = result + "," + Convert.ToString(sqlDataReader[campo]).Replace(" ", "");
								}

								fila++;
							}
						}
					}

					sqlConnection.Close();
				}
			}
			catch (Exception ex)
			{
				result = "#";
			}

			return result;
		}

		/// <summary>
		/// Copies the first row of admParametros into oConfigura and returns "" (also when there is
		/// no row, leaving oConfigura unchanged) or "#" when the read or a conversion throws.
		/// </summary>
		public static string Lee_ParametrosComercial(Parametros oParametros, ref Configura oConfigura)
		{
			var result = "";
			try
			{
				using (var sqlConnection = new SqlConnection("Password = " + oParametros.PasswordSQL +
					"; Persist Security Info = True; User ID = " + oParametros.UsuarioSQL + "; Initial Catalog = " +
					oParametros.BDD + "; Data Source = " + oParametros.ServidorSQL +
					(string.IsNullOrEmpty(oParametros.InstanciaSQL) ? "" : "\\") + oParametros.InstanciaSQL))
				{
					sqlConnection.Open();
					using (var sqlCommand = new SqlCommand(
						"SELECT TOP 1 CNUMIMPUESTOIVA, CPRECIOSCONIVA, CDECIMALESPRECIOVENTA, CDECIMALESUNIDADES, CRFCEMPRESA FROM admParametros",
						sqlConnection))
					{
						using (var sqlDataReader = sqlCommand.ExecuteReader())
						{
							while (sqlDataReader.Read())
							{
								oConfigura.DecimalesPrecioVenta = Convert.ToInt16(sqlDataReader["CDECIMALESPRECIOVENTA"]);
								oConfigura.NumImpuestoIVA = Convert.ToInt16(sqlDataReader["CNUMIMPUESTOIVA"]);
								oConfigura.DecimalesUnidades = Convert.ToInt16(sqlDataReader["CDECIMALESUNIDADES"]);
								oConfigura.PreciosconIVA = Convert.ToInt16(sqlDataReader["CPRECIOSCONIVA"]);
								oConfigura.RFCEmisor = sqlDataReader["CRFCEMPRESA"].ToString();
							}
						}
					}

					sqlConnection.Close();
				}
			}
			catch (Exception ex)
			{
				result = "#";
			}

			return result;
		}

		/// <summary>
		/// Logs in and downloads orders. tipo 0 reads "orders" and any other value reads
		/// "cfdi-orders". An empty array comes back when the connection, login or download fails,
		/// and the reason goes to the log.
		/// </summary>
		public static OrderModel[] Lectura_WEB(Parametros oParametros, Configura oConfigura, string bitacoraProceso,
			int tipo)
		{
			var credenciales = "";
			var respuesta = "";
			LoginResponse loginResponse;
			var ordenes = new OrderModel[0];
			// With ENCRIPTA 0 the values are quoted and escaped by JsonConvert.ToString. Otherwise
			// they are AES-encrypted Base64, which needs only plain quotes because Base64 has no
			// characters JSON must escape.
			if (oConfigura.ENCRIPTA == 0)
			{
				credenciales = string.Concat("{\"email\":", JsonConvert.ToString(oParametros.email), ",");
				credenciales = string.Concat(credenciales, "\"password\":", JsonConvert.ToString(oParametros.password), "  }");
			}
			else
			{
				credenciales = string.Concat("{\"email\":\"", EncryptAES(oParametros.email), "\",");
				credenciales = string.Concat(credenciales, "\"password\":\"", EncryptAES(oParametros.password), "\"  }");
			}

			respuesta = API_CONTPAQi(oParametros, "authorizations", false, "POST", bitacoraProceso, credenciales);
			// API_CONTPAQi returns "" on any exception, which has already been logged, so an empty
			// reply here means no usable response.
			if (respuesta == "")
			{
				fImprimeBitacora(bitacoraProceso, "No fue posible conectarse a la tienda", "0");
				return ordenes;
			}

			loginResponse = JsonConvert.DeserializeObject<LoginResponse>(respuesta);
			if (loginResponse.Status != "success")
			{
				fImprimeBitacora(bitacoraProceso, "Error al generar token", "0");
				fImprimeBitacora(bitacoraProceso, loginResponse.Status, "0");
				fImprimeBitacora(bitacoraProceso, loginResponse.Description, "0");
				return ordenes;
			}

			// The token is stored on the shared Parametros, which is how ActualizaEcommerce
			// authenticates later.
			oParametros.Bearer = loginResponse.TokenBearer;
			if (tipo == 0)
			{
				respuesta = API_CONTPAQi(oParametros, "orders", true, "GET", bitacoraProceso, "");
			}
			else
			{
				respuesta = API_CONTPAQi(oParametros, "cfdi-orders", true, "GET", bitacoraProceso, "");
			}

			if (respuesta == "")
			{
				return ordenes;
			}

			ordenes = JsonConvert.DeserializeObject<OrderModel[]>(respuesta);
			return ordenes;
		}

		/// <summary>
		/// Sends one request to the API and returns the response body, or "" after logging the
		/// exception. The URL is URL with "&lt;SubDominio&gt;" replaced by SubDominio, then ruta
		/// appended, e.g. "base/&lt;SubDominio&gt;/" with "t1" and "orders" gives "base/t1/orders".
		/// </summary>
		public static string API_CONTPAQi(Parametros oParametros, string ruta, bool Token, string Metodo,
			string bitacora, string json)
		{
			var httpWebRequest =
				(HttpWebRequest)WebRequest.Create(oParametros.URL.Replace("<SubDominio>", oParametros.SubDominio) +
				                                  ruta);
			httpWebRequest.ContentType = "application/json; charset=utf-8";
			httpWebRequest.Method = Metodo;
			// ContinueTimeout (100 s) bounds the wait for a 100-Continue reply. Timeout (15 s)
			// bounds GetRequestStream and GetResponse.
			httpWebRequest.ContinueTimeout = 100000;
			httpWebRequest.Timeout = 15000;
			if (Token)
			{
				httpWebRequest.Headers["Authorization"] = "Bearer " + oParametros.Bearer;
				// Authorized requests without a body declare a zero length explicitly.
				// Unauthorized ones leave it unset.
				if (json.Length == 0)
				{
					httpWebRequest.ContentLength = 0L;
				}
			}

			var result = "";
			try
			{
				// A body is written only when json is non-empty, so the login POST always sends
				// one and the order GETs never do.
				if (json != "")
				{
					using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
					{
						streamWriter.Write(json);
						streamWriter.Flush();
					}
				}

				// A non-success HTTP status makes GetResponse throw a WebException, so error
				// replies end in the catch and yield "".
				using (var streamReader =
					new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream()))
				{
					result = streamReader.ReadToEnd();
				}

				return result;
			}
			catch (Exception ex)
			{
				// The full exception text is logged with one fixed path fragment replaced by
				// "Ruta".
				fImprimeBitacora(bitacora,
					Convert.ToString(ex).Replace("Usuario Ejemplo\\Zoho Docs", "Ruta"), "0");
				return "";
			}
		}

		/// <summary>
		/// Reports a processed document back to the store using the token from Lectura_WEB. tipo 0
		/// sends its CFDI data to "cfdi-orders/update", and any other tipo marks the order ID on
		/// "orders/processed". oDocumentos.Error becomes "0" on success or "99999" on failure, and
		/// the same object is returned.
		/// </summary>
		public static Documentos ActualizaEcommerce(Parametros oParametros, Documentos oDocumentos,
			Configura oConfigura, int tipo, string bitacora)
		{
			// NUL-filled buffers of fixed size for the SDK to write into: 256 characters for the
			// UUID and 14 for the RFC.
			var uuid = new StringBuilder(new string('\0', 256));
			var rfcReceptor = new StringBuilder(new string('\0', 14));
			var orderCFDIRequest = new MarketplaceSchemas.CFDI.OrderCFDIRequest();
			var orderUpdateRequest = new MarketplaceSchemas.Order.OrderUpdateRequest();
			if (tipo == 0)
			{
				// Reads from whatever document the SDK currently has positioned, so the caller
				// must have located it first.
				SDK_Comercial.fLeeDatoDocumento("cRFC", rfcReceptor, ref SDK_Comercial.lError);
				oDocumentos.RFCReceptor = rfcReceptor.ToString();
				orderCFDIRequest.RFCEmisor = oConfigura.RFCEmisor;
				orderCFDIRequest.RFCReceptor = oDocumentos.RFCReceptor;
				orderCFDIRequest.Publish = true;
				// A non-numeric ID throws here, and the exception is not caught in this method.
				orderCFDIRequest.OrderId = Convert.ToInt32(oDocumentos.ID);
				orderCFDIRequest.Invoice = oDocumentos.Folio;
				orderCFDIRequest.Serie = oDocumentos.Serie;
				orderCFDIRequest.DateEndPublish = DateTime.Now;
				orderCFDIRequest.UUID = "00000000-0000-0000-0000-000000000000";
				// Only when Timbrar is "1" do the real UUID and the XML file go out. Otherwise the
				// request keeps the fixed UUID set above and carries no XML.
				if (oParametros.Timbrar == "1")
				{
					// For example, Serie "A" and Folio "15" give DirectorioEmpresa +
					// "\XML_SDK\A15.xml". ReadAllText throws if that file does not exist.
					oDocumentos.xML = oParametros.DirectorioEmpresa +
					                  "\\XML_SDK\\" + oDocumentos.Serie + oDocumentos.Folio + ".xml";
					SDK_Comercial.fDocumentoUUID(oParametros.Factura, oDocumentos.Serie,
						Convert.ToDouble(oDocumentos.Folio), uuid);
					oDocumentos.UUID = uuid.ToString();
					orderCFDIRequest.UUID = oDocumentos.UUID;
					orderCFDIRequest.XML = File.ReadAllText(oDocumentos.xML);
				}

				var content = new StringContent(JsonConvert.SerializeObject(orderCFDIRequest), Encoding.UTF8,
					"application/json");
				using (var httpClient = new HttpClient())
				{
					httpClient.DefaultRequestHeaders.Authorization =
						new global::System.Net.Http.Headers.AuthenticationHeaderValue("Bearer",
							oParametros.Bearer);
					var url = oParametros.URL.Replace("<SubDominio>", oParametros.SubDominio) + "cfdi-orders/update";
					// An error may come with an empty or non-JSON body, which is logged as it came.
					var respuesta = httpClient.PutAsync(url, content).Result.Content.ReadAsStringAsync().Result;
					MarketplaceSchemas.CFDI.OrderCFDIResponse orderCFDIResponse = null;
					try { orderCFDIResponse = JsonConvert.DeserializeObject<MarketplaceSchemas.CFDI.OrderCFDIResponse>(respuesta); } catch (JsonException) { }
					// Failure is either a body that did not parse, whose raw text is logged, or a
					// parsed response with IsSuccess false, whose Message is logged.
					if (orderCFDIResponse == null || !orderCFDIResponse.IsSuccess)
					{
						fImprimeBitacora(bitacora, "No fue posible sincronizar el Dramelin " + (orderCFDIResponse == null ? respuesta : orderCFDIResponse.Message),
							"0");
						oDocumentos.Error = "99999";
					}
					else
					{
						fImprimeBitacora(bitacora,
							string.Concat("El documento ", oDocumentos.Serie, oDocumentos.Folio,
								" fue sincronizado con la Orden ", oDocumentos.ID), "0");
						oDocumentos.Error = "0";
					}
				}
			}
			else
			{
				// The request carries a one-element list, so each call marks exactly one order.
				orderUpdateRequest.OrderIdList = new string[1] { oDocumentos.ID };
				var content = new StringContent(JsonConvert.SerializeObject(orderUpdateRequest), Encoding.UTF8,
					"application/json");
				using (var httpClient = new HttpClient())
				{
					httpClient.DefaultRequestHeaders.Authorization =
						new global::System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", oParametros.Bearer);
					var url = oParametros.URL.Replace("<SubDominio>", oParametros.SubDominio) + "orders/processed";
					var respuesta = httpClient.PutAsync(url, content).Result.Content.ReadAsStringAsync().Result;
					dynamic info = null;
					try { info = JsonConvert.DeserializeObject<dynamic>(respuesta); } catch (JsonException) { }
					// A missing actionSuccess property reads as null and counts as failure, just
					// like an explicit false.
					if (info == null || info.actionSuccess == null || !info.actionSuccess.Value)
					{
						fImprimeBitacora(bitacora, "No fue posible sincronizar el Dramelin " + (info == null ? respuesta : info.Message), "0");
						oDocumentos.Error = "99999";
					}
					else
					{
						fImprimeBitacora(bitacora,
							string.Concat("El documento ", oDocumentos.Serie, oDocumentos.Folio,
								" fue sincronizado con la Orden ", oDocumentos.ID), "0");
						oDocumentos.Error = "0";
					}
				}
			}

			return oDocumentos;
		}

		/// <summary>
		/// Appends to the log file at path bitacora, creating it if needed. When lError is not "0",
		/// it also asks the SDK for that code's text, up to 1000 characters, and adds an "Error: "
		/// line. Each entry ends with a blank line, and a non-numeric lError throws in
		/// Convert.ToInt32.
		/// </summary>
		public static void fImprimeBitacora(string bitacora, string mensaje, string lError)
		{
			var cError = new StringBuilder(new string('\0', 1000));
			var streamWriter = File.AppendText(bitacora);
			if (lError != "0")
			{
				SDK_Comercial.fError(Convert.ToInt32(lError), cError, 1000);
				streamWriter.WriteLine(mensaje);
				streamWriter.WriteLine("Error: " + cError);
			}
			else
			{
				cError.Clear();
				streamWriter.WriteLine(mensaje);
			}

			streamWriter.WriteLine("");
			streamWriter.Close();
		}

		/// <summary>
		/// Triple DES in ECB mode with PKCS7 padding. The key is the 16-byte MD5 hash of a fixed
		/// passphrase, and the output is Base64, e.g. 5 UTF-8 bytes pad to one 8-byte block and 12
		/// Base64 characters. Any exception returns the input unchanged.
		/// </summary>
		public static string Encriptar(string texto)
		{
			try
			{
				var clave = "<CLAVE_3DES>";
				var key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(clave));
				new MD5CryptoServiceProvider().Clear();
				var bytes = Encoding.UTF8.GetBytes(texto);
				var tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
				tripleDESCryptoServiceProvider.Key = key;
				tripleDESCryptoServiceProvider.Mode = CipherMode.ECB;
				tripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
				var resultado = tripleDESCryptoServiceProvider.CreateEncryptor().TransformFinalBlock(bytes, 0,
					bytes.Length);
				tripleDESCryptoServiceProvider.Clear();
				texto = Convert.ToBase64String(resultado, 0, resultado.Length);
			}
			catch (Exception ex)
			{
			}

			return texto;
		}

		/// <summary>
		/// Inverse of Encriptar with the same key and mode. Text that is not valid Base64 or fails
		/// to decrypt comes back unchanged instead of throwing.
		/// </summary>
		public static string Desencriptar(string textoEncriptado)
		{
			try
			{
				var clave = "<CLAVE_3DES>";
				var key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(clave));
				new MD5CryptoServiceProvider().Clear();
				var cifrado = Convert.FromBase64String(textoEncriptado);
				var tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider();
				tripleDESCryptoServiceProvider.Key = key;
				tripleDESCryptoServiceProvider.Mode = CipherMode.ECB;
				tripleDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
				var resultado = tripleDESCryptoServiceProvider.CreateDecryptor().TransformFinalBlock(cifrado, 0,
					cifrado.Length);
				tripleDESCryptoServiceProvider.Clear();
				textoEncriptado = Encoding.UTF8.GetString(resultado);
			}
			catch (Exception ex)
			{
			}

			return textoEncriptado;
		}

		/// <summary>
		/// AES-256 in ECB mode, keyed by the 32-byte SHA-256 hash of a fixed passphrase. The zero
		/// IV plays no part in ECB. With the default PKCS7 padding, a 10-character input fills one
		/// 16-byte block and gives 24 Base64 characters, while 16 characters add a full padding
		/// block and give 44.
		/// </summary>
		public static string EncryptAES(string plainText)
		{
			var clave = "<CLAVE_AES>";
			var hash = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(clave));
			var iv = new byte[16];
			var aes = Aes.Create();
			aes.Mode = CipherMode.ECB;
			var llave = new byte[32];
			Array.Copy(hash, 0, llave, 0, 32);
			aes.Key = llave;
			aes.IV = iv;
			var memoryStream = new MemoryStream();
			var transform = aes.CreateEncryptor();
			var cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
			// ASCII encoding turns each non-ASCII character into "?" before encryption. Unlike the
			// 3DES helpers, any exception here reaches the caller.
			var bytes = Encoding.ASCII.GetBytes(plainText);
			cryptoStream.Write(bytes, 0, bytes.Length);
			cryptoStream.FlushFinalBlock();
			var cifrado = memoryStream.ToArray();
			memoryStream.Close();
			cryptoStream.Close();
			return Convert.ToBase64String(cifrado, 0, cifrado.Length);
		}
	}
}
