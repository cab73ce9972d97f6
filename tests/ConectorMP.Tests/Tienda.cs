using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ConectorMP.Tests
{
    /// <summary>
    /// The orders of the store stand-in's data file (STORE_DATA, set by stubs/run.sh). The start
    /// command serves the same file, so a test that changes it puts back with Restaura what Guarda read.
    /// </summary>
    static class Tienda
    {
        static string Archivo => Environment.GetEnvironmentVariable("STORE_DATA");

        public static string Guarda() => File.ReadAllText(Archivo);

        public static void Restaura(string datos) => File.WriteAllText(Archivo, datos);

        public static JObject Orden(int id, string tipo, string moneda, string codigo, params object[] productos)
        {
            var orden = JObject.FromObject(new
            {
                Id = id,
                CustomerInfo = new { ClientCode = codigo, Fullname = "Cliente " + codigo, Rfc = "GOMA800101AB1", Email = "c@cliente.test", CountryId = 52, Street = "Av. Reforma", ExternalNumber = "10", PostalCode = "06600", ShippingStreet = "Calle Roble 5" },
                OrderInfo = new { CfdiUse = "G03", OrderReference = "WEB-" + id, PaymentMethodId = "PUE", CurrencyCode = moneda },
                OrderProducts = productos
            });
            return new JObject { ["kind"] = tipo, ["pending"] = true, ["order"] = orden };
        }

        public static object Producto(string sku, double cantidad, double precio, double descuento = 0)
        {
            return new { ProductSku = sku, ProductName = "Producto " + sku, Quantity = cantidad, UnitPrice = precio, UnitPriceIncTax = precio * 1.16, Discount = descuento };
        }

        public static void Ordenes(params JObject[] ordenes)
        {
            var datos = JObject.Parse(File.ReadAllText(Archivo));
            datos["orders"] = new JArray(ordenes);
            File.WriteAllText(Archivo, datos.ToString());
        }

        public static JObject Leida(int id)
        {
            return JObject.Parse(File.ReadAllText(Archivo))["orders"].Cast<JObject>().Single(o => (int)o["order"]["Id"] == id);
        }
    }
}
