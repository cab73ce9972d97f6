// Stand-in for the store's REST API (it can't be reached from here): an HTTP server on loopback that
// keeps its accounts, settings and orders in a data file, re-read on every request and written back
// when an order is reported. Routes, below {prefix}/{subdominio}/api/:
//   POST authorizations-external  app credentials -> LoginResponse
//   GET  GetSettingFenreto        the sign-in settings, for a token from authorizations-external
//   POST authorizations-fenreto   email and licence code, AES-encrypted -> LoginResponse (store token)
//   GET  cfdi-orders, orders      pending orders of registered customers / walk-in sales
//   PUT  cfdi-orders/update       OrderCFDIRequest -> OrderCFDIResponse
//   PUT  orders/processed         OrderUpdateRequest -> actionSuccess, message
// Usage: StoreStandIn.exe DATAFILE [PREFIX]   (PREFIX defaults to http://127.0.0.1:8085/)
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MarketplaceSchemas.CFDI;
using MarketplaceSchemas.Login;
using MarketplaceSchemas.Order;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

static class StoreStandIn
{
    static string archivo;
    static readonly HashSet<string> tokensApp = new HashSet<string>();
    static readonly HashSet<string> tokensTienda = new HashSet<string>();
    static readonly object candado = new object();

    static void Main(string[] args)
    {
        archivo = args[0];
        var listener = new HttpListener();
        listener.Prefixes.Add(args.Length > 1 ? args[1] : "http://127.0.0.1:8085/");
        listener.Start();
        Console.WriteLine("store stand-in listening on " + listener.Prefixes.First());
        while (true)
        {
            var ctx = listener.GetContext();
            lock (candado)
            {
                try { Atiende(ctx); }
                catch (Exception ex) { Responde(ctx, 500, new { Message = ex.Message }); }
            }
        }
    }

    static void Responde(HttpListenerContext ctx, int estado, object cuerpo, bool camel = false)
    {
        var settings = camel ? new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() } : null;
        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(cuerpo, settings));
        ctx.Response.StatusCode = estado;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.Close();
    }

    /// <summary>A new bearer token, kept in tokens for the later requests that must present it.</summary>
    static string Token(HashSet<string> tokens)
    {
        var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
        tokens.Add(token);
        return token;
    }

    static bool Autorizado(HttpListenerContext ctx, HashSet<string> tokens)
    {
        var header = ctx.Request.Headers["Authorization"] ?? "";
        return header.StartsWith("Bearer ") && tokens.Contains(header.Substring(7));
    }

    static LoginResponse Acceso(HashSet<string> tokens)
    {
        return new LoginResponse { Status = "success", TokenBearer = Token(tokens), ExpiresOn = DateTime.Now.AddHours(1), Description = "" };
    }

    /// <summary>AES-256-CBC with a zero IV and the SHA-256 of the shared secret as key, as the program encrypts.</summary>
    static string Descifra(string texto, string secreto)
    {
        using (var aes = Aes.Create())
        {
            aes.Mode = CipherMode.CBC;
            aes.Key = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(secreto));
            aes.IV = new byte[16];
            var datos = Convert.FromBase64String(texto);
            return Encoding.ASCII.GetString(aes.CreateDecryptor().TransformFinalBlock(datos, 0, datos.Length));
        }
    }

    static List<string> Valida(object modelo)
    {
        var errores = new List<ValidationResult>();
        Validator.TryValidateObject(modelo, new ValidationContext(modelo), errores, true);
        return errores.Select(e => e.ErrorMessage).ToList();
    }

    static void Atiende(HttpListenerContext ctx)
    {
        var datos = JObject.Parse(File.ReadAllText(archivo));
        var partes = ctx.Request.Url.AbsolutePath.Trim('/').Split('/').ToList();
        var api = partes.IndexOf("api");
        if (api < 1 || partes[api - 1] != (string)datos["subdominio"])
        {
            Responde(ctx, 404, new { Message = "No existe la tienda" });
            return;
        }
        var ruta = string.Join("/", partes.Skip(api + 1));
        var metodo = ctx.Request.HttpMethod;
        var cuerpo = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();

        if (metodo == "POST" && ruta == "authorizations-external")
        {
            var credenciales = JObject.Parse(cuerpo);
            var ok = (string)credenciales["userName"] == (string)datos["app"]["userName"] && (string)credenciales["password"] == (string)datos["app"]["password"];
            Responde(ctx, 200, ok ? Acceso(tokensApp) : new LoginResponse { Status = "unauthorized", Description = "Credenciales de la aplicación no válidas" });
        }
        else if (metodo == "GET" && ruta == "GetSettingFenreto")
        {
            if (Autorizado(ctx, tokensApp)) Responde(ctx, 200, datos["settings"]);
            else Responde(ctx, 401, new { Message = "Token no válido" });
        }
        else if (metodo == "POST" && ruta == "authorizations-fenreto")
        {
            var cuenta = JObject.Parse(cuerpo);
            string email, licencia;
            try
            {
                email = Descifra((string)cuenta["email"], (string)datos["sharedSecret"]);
                licencia = Descifra((string)cuenta["licenseCode"], (string)datos["sharedSecret"]);
            }
            catch (Exception) { email = licencia = null; }
            var ok = datos["accounts"].Any(a => string.Equals((string)a["email"], email, StringComparison.OrdinalIgnoreCase) && (string)a["licenseCode"] == licencia);
            Responde(ctx, 200, ok ? Acceso(tokensTienda) : new LoginResponse { Status = "unauthorized", Description = "La cuenta o la licencia no son válidas" });
        }
        else if (!Autorizado(ctx, tokensTienda))
        {
            Responde(ctx, 401, new { Message = "Token no válido" });
        }
        else if (metodo == "GET" && (ruta == "cfdi-orders" || ruta == "orders"))
        {
            var tipo = ruta == "cfdi-orders" ? "cfdi" : "order";
            Responde(ctx, 200, datos["orders"].Where(o => (string)o["kind"] == tipo && (bool)o["pending"]).Select(o => o["order"]).ToList());
        }
        else if (metodo == "PUT" && ruta == "cfdi-orders/update")
        {
            var solicitud = JsonConvert.DeserializeObject<OrderCFDIRequest>(cuerpo);
            var errores = Valida(solicitud);
            var orden = datos["orders"].FirstOrDefault(o => (string)o["kind"] == "cfdi" && (bool)o["pending"] && (int)o["order"]["Id"] == solicitud.OrderId);
            if (errores.Count == 0 && orden == null) errores.Add("La orden " + solicitud.OrderId + " no está pendiente");
            if (errores.Count == 0)
            {
                orden["pending"] = false;
                orden["reported"] = JObject.FromObject(solicitud);
                File.WriteAllText(archivo, datos.ToString());
            }
            Responde(ctx, 200, new OrderCFDIResponse { IsSuccess = errores.Count == 0, Message = string.Join("; ", errores) });
        }
        else if (metodo == "PUT" && ruta == "orders/processed")
        {
            var solicitud = JsonConvert.DeserializeObject<OrderUpdateRequest>(cuerpo);
            var errores = Valida(solicitud);
            var estados = new List<OrderpdateStatus>();
            foreach (var id in solicitud.OrderIdList ?? new string[0])
            {
                var orden = datos["orders"].FirstOrDefault(o => (string)o["kind"] == "order" && (bool)o["pending"] && (string)o["order"]["Id"] == id);
                if (orden != null)
                {
                    orden["pending"] = false;
                    orden["reported"] = JObject.FromObject(solicitud);
                }
                estados.Add(new OrderpdateStatus { OrderId = int.TryParse(id, out var n) ? n : 0, UpdateSuccess = orden != null, Message = orden != null ? "" : "La orden no está pendiente" });
            }
            if (estados.Any(e => e.UpdateSuccess)) File.WriteAllText(archivo, datos.ToString());
            var exito = errores.Count == 0 && estados.All(e => e.UpdateSuccess);
            errores.AddRange(estados.Where(e => !e.UpdateSuccess).Select(e => e.OrderId + ": " + e.Message));
            Responde(ctx, 200, new OrderUpdateResponse { ActionSuccess = exito, Message = string.Join("; ", errores), OrdersUpdateStatus = estados }, true);
        }
        else
        {
            Responde(ctx, 404, new { Message = "Ruta no encontrada: " + ruta });
        }
    }
}
