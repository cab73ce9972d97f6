/*
 * Handles customer records through the commercial SDK and the SQL database described by
 * Parametros. AsignarMonedaExtranjeraCliente maps an order's currency code to a catalogue id
 * through MonedaServicio and writes it to the customer when needed. ObtenerClienteRFC resolves an
 * RFC to a customer code with SQL, then reads that customer into a ClienteDto. Where SDK results
 * are checked, zero means success.
 */
using ConectorMP.Datos;
using ConectorMP.Enums;
using ConectorMP.Helpers;
using ConectorMP.Modelos;
using ConectorMP.Modelos.Cliente;
using MarketplaceSchemas.Order;
using System;
using System.Linq;
using System.Text;
namespace ConectorMP.Servicios
{
    public class ClienteServicio
    {
        private Parametros Parametros { get; set; }

        public ClienteServicio(Parametros oParametros)
        {
            Parametros = oParametros;
        }

        /// <summary>
        /// Returns "0" when the customer needs no change or the change was saved. It returns
        /// "99999" when a step in the try fails, after logging its message, and "99998" when
        /// Parametros.MonedaExtranjera is not "1". Example: an order currency missing from the
        /// catalogue ends as "99999".
        /// </summary>
        public string AsignarMonedaExtranjeraCliente(OrderModel Documento, string bitacora)
        {
            var respuestaCodigo = "0";
            if (Parametros.MonedaExtranjera.Equals("1"))
            {
                {
                    try
                    {
                        var monedaServicio = new MonedaServicio(Parametros);
                        var monedas = monedaServicio.GetMonedas();
                        // Orders without a client code fall back to the Parametros.Mostrador code.
                        var codigoCliente = Documento.CustomerInfo.ClientCode == null ? Parametros.Mostrador : Documento.CustomerInfo.ClientCode;
                        if (!ClientePermiteMonedaExtranjera(codigoCliente))
                        {
                            // Matches the order currency against each catalogue entry's SAT key;
                            // the first match's Id becomes the customer's new currency.
                            var monedaIso = monedas.Where(x => x.ClaveSat.Equals(Documento.OrderInfo.CurrencyCode));
                            if (monedaIso != null && monedaIso.Any())
                            {
                                var monedaModificada = ModificaMonedaClienteProveedor(codigoCliente,(ComercialMonedas)(monedaIso.FirstOrDefault().Id));
                                if (monedaModificada.Equals(0))
                                {
                                    Genericos.fImprimeBitacora(bitacora, $"Se modificó la moneda cliente: " + codigoCliente, "0");
                                }
                                else
                                {
                                    Genericos.fImprimeBitacora(bitacora, $"Problemas al modificar moneda del cliente: " + codigoCliente, respuestaCodigo.ToString());
                                    // Both throws only feed the catch below, which logs the
                                    // message and returns "99999", so nothing thrown in this try
                                    // leaves the method.
                                    throw new Exception($"---> Orden:{Documento.Id}, Orden Moneda:{Documento.OrderInfo.CurrencyCode}. Validar Cliente.");
                                }
                            }
                            else
                            {
                                throw new Exception("La moneda de la orden:"+Documento.OrderInfo.CurrencyCode+", no se encuentra registrada en el catalogo de monedas de CONTPAQi Comercial Premium.");
                            }                            
                        }

                    }
                    catch (Exception ex)
                    {
                        Genericos.fImprimeBitacora(bitacora, ex.Message, "0");
                        return respuestaCodigo = "99999";
                    }
                }
            }
            else
            {
                Genericos.fImprimeBitacora(bitacora, Defaults.errorConfigurationMoneda, "0");
                return respuestaCodigo = "99998";
            }
            return respuestaCodigo;
        }

        /// <summary>
        /// Returns false only when the customer is found, CIDMONEDA reads back, and its number
        /// differs from SKMonedaIso.Monedas.ISOMONEDA. A failed search or read keeps true, so the
        /// caller attempts no change.
        /// </summary>
        private bool ClientePermiteMonedaExtranjera(string codigoCliente)
        {
            var permite = true;
            StringBuilder monedaSat = new StringBuilder();
            if (SDK_Comercial.fBuscaCteProv(codigoCliente) == 0 &&
                SDK_Comercial.fLeeDatoCteProv("CIDMONEDA", monedaSat, 200) == 0 &&
                !SKMonedaIso.Monedas.ISOMONEDA.Equals(int.Parse(monedaSat.ToString())))
            {
                permite = false;
            }
            return permite;
        }

        /// <summary>
        /// Search, edit, set CIDMONEDA and save run in that order, each only if the previous step
        /// returned zero. The method returns the first non-zero code, or zero, and an exception
        /// gives 3. Example: an edit returning 5 skips set and save and yields 5.
        /// </summary>
        private int ModificaMonedaClienteProveedor(string codigoCliente, ComercialMonedas monedaAsignar)
        {
            var resultado = 0;
            try
            {
                resultado = SDK_Comercial.fBuscaCteProv(codigoCliente);
                if (resultado == 0)
                {
                    int idMoneda= (int)monedaAsignar;
                    resultado = SDK_Comercial.fEditaCteProv();
                    if (resultado == 0)
                        resultado = SDK_Comercial.fSetDatoCteProv("CIDMONEDA", idMoneda.ToString());
                    if (resultado == 0)
                        resultado = SDK_Comercial.fGuardaCteProv();
                }
            }
            catch (Exception)
            {
                resultado = 3;
            }
            return resultado;
        }

        public ClienteDto ObtenerClienteRFC(Parametros oParametro, OrderModel documento)
        {
            // Single quotes are doubled so the RFC stays inside the SQL string literal; for
            // example, A'B becomes A''B.
            var rfc = documento.CustomerInfo.Rfc?.Replace("'", "''");
            // Only active customers (cestatus = 1) match, and since every matching row has the
            // same RFC, the ordering effectively picks the newest CFECHAALTA.
            var codigoCliente =
                Genericos.Lectura_SQL(oParametro, $"select TOP 1 CCODIGOCLIENTE from admClientes where CRFC = '{rfc}' and cestatus = 1  ORDER BY CRFC, CFECHAALTA DESC", "CCODIGOCLIENTE");
            return ObtenerDatosCliente(codigoCliente);
        }
        /// <summary>
        /// Returns null when the customer search does not return zero. Otherwise it fills the DTO
        /// from one buffer cleared before each read, and a non-numeric id field makes int.Parse
        /// throw to the caller.
        /// </summary>
        private ClienteDto ObtenerDatosCliente(string codigoCliente)
        {
            ClienteDto resultado = null;
            StringBuilder valor = new StringBuilder("");
            if (SDK_Comercial.fBuscaCteProv(codigoCliente) == 0)
            {
                resultado = new ClienteDto();
                SDK_Comercial.fLeeDatoCteProv("CIDCLIENTEPROVEEDOR", valor, 100);
                resultado.Id = int.Parse(valor.ToString().Trim());

                valor.Clear();
                SDK_Comercial.fLeeDatoCteProv("CCODIGOCLIENTE", valor, 100);
                resultado.Codigo = valor.ToString().Trim();

                valor.Clear();
                SDK_Comercial.fLeeDatoCteProv("CRAZONSOCIAL", valor, 100);
                resultado.RazonSocial = valor.ToString().Trim();

                valor.Clear();
                SDK_Comercial.fLeeDatoCteProv("CRFC", valor, 20);
                resultado.RFC = valor.ToString().Trim();

                valor.Clear();
                SDK_Comercial.fLeeDatoCteProv("CIDMONEDA", valor, 20);
                resultado.IdMoneda = int.Parse(valor.ToString());

                valor.Clear();
                SDK_Comercial.fLeeDatoCteProv("CIDMONEDA2", valor, 20);
                resultado.IdMonedaDocumento = int.Parse(valor.ToString().Trim());
            }
            return resultado;
        }
    }
}
