using System;
using System.Linq;
using System.Text;
using comercial = SDK_Comercial;
using ConectorMP.Modelos;
using ConectorMP.Modelos.Moneda;
using ConectorMP.Servicios;
using MarketplaceSchemas.Order;

namespace ConectorMP.Datos
{
    /// <summary>
    /// The program's version of Datos.Basicos_SDK_Comercial: the same create, edit, set-field and
    /// save sequences, with the order's currency taken from the company's catalogue, discount lines
    /// and the shipping address. The record structs and ids are static, so calls must not overlap.
    /// </summary>
    class Basicos_SDK_Comercial
    {
        private static comercial.tDocumento ltDocumento;
        private static comercial.tMovimiento ltMovimiento;
        private static comercial.tClientesProv ltClienteProv;
        private static comercial.tProducto ltProducto;
        private static int lIdDocumento;
        private static int lIdMovimiento;
        private static int lIdClienteProv;
        private static int lIdProducto;

        /// <summary>
        /// The currency of the company's catalogue whose SAT key is the order's CurrencyCode, or
        /// null when the catalogue has none.
        /// </summary>
        private static MonedaDto MonedaOrden(OrderModel Documento, Parametros oParametros)
        {
            return new MonedaServicio(oParametros).GetMonedas()
                .FirstOrDefault(x => x.ClaveSat.Equals(Documento.OrderInfo.CurrencyCode));
        }

        /// <summary>
        /// Answers 88888 when the order's currency is not in the company's catalogue; otherwise the
        /// customer is created in that currency.
        /// </summary>
        public int fAgregaClienteProv(OrderModel Documento, Parametros oParametros)
        {
            int lError = 0;

            try
            {
                var moneda = MonedaOrden(Documento, oParametros);
                if (moneda == null)
                    return 88888;

                ltClienteProv.cCodigoCliente = Documento.CustomerInfo.ClientCode;
                ltClienteProv.cRFC = Documento.CustomerInfo.Rfc;
                ltClienteProv.cRazonSocial = Documento.CustomerInfo.Fullname;
                ltClienteProv.cFechaAlta = System.DateTime.Now.ToString("MM/dd/yyyy");
                ltClienteProv.cTipoCliente = (int)comercial.TipoProveedorCliente.Cliente;
                ltClienteProv.cNombreMoneda = moneda.Nombre;

                lError = comercial.fAltaCteProv(ref lIdClienteProv, ref ltClienteProv);
                if (lError == 0)
                {
                    lError = comercial.fEditaCteProv();
                    lError = comercial.fSetDatoCteProv("CUSOCFDI", Documento.OrderInfo.CfdiUse);
                    lError = comercial.fSetDatoCteProv("CMETODOPAG", Documento.OrderInfo.PaymentMethodId);
                    lError = comercial.fSetDatoCteProv("CEMAIL1", Documento.CustomerInfo.Email);
                    lError = comercial.fGuardaCteProv();
                }
            }
            catch
            {
                lError = (int)comercial.MensajesError.AltaCliente;
            }

            return lError;
        }

        /// <summary>
        /// Sets fields on the customer already selected in the SDK; the caller positions on it first.
        /// </summary>
        public int fModificaClienteProv(OrderModel Documento, Parametros oParametros)
        {
            int lError = 0;

            try
            {
                lError = comercial.fEditaCteProv();
                lError = comercial.fSetDatoCteProv("CRAZONSOCIAL", Documento.CustomerInfo.Fullname);
                lError = comercial.fSetDatoCteProv("CUSOCFDI", Documento.OrderInfo.CfdiUse);
                lError = comercial.fSetDatoCteProv("CRFC", Documento.CustomerInfo.Rfc);
                lError = comercial.fSetDatoCteProv("CEMAIL1", Documento.CustomerInfo.Email);
                lError = comercial.fGuardaCteProv();
            }
            catch
            {
                lError = (int)comercial.MensajesError.ModificarCliente;
            }

            return lError;
        }

        /// <summary>
        /// Tipo 1 (walk-in pass) creates the document with the Nota concept, any other with Factura.
        /// Error is 55555 when the order's currency is not in the company's catalogue.
        /// </summary>
        public void fAltaDocumento(ref Documentos oDocumento, OrderModel Documento, Parametros oParametros, int Tipo)
        {
            var lError = (int)comercial.TipoDocumentoFisico.Seleccion1;

            try
            {
                oDocumento.ID = Documento.Id.ToString();

                var moneda = MonedaOrden(Documento, oParametros);
                if (moneda == null)
                {
                    oDocumento.Error = "55555";
                    return;
                }

                ltDocumento.aCodConcepto = Tipo == 1 ? oParametros.Nota : oParametros.Factura;
                ltDocumento.aCodigoCteProv = oDocumento.CodigoCliente;
                ltDocumento.aReferencia = Documento.Id.ToString();
                ltDocumento.aNumMoneda = moneda.Id;
                ltDocumento.aFecha = System.DateTime.Now.ToString("MM/dd/yyyy");
                lError = comercial.fAltaDocumento(ref lIdDocumento, ref ltDocumento);
                if (lError == 0)
                {
                    lError = comercial.fEditarDocumento();
                    lError = comercial.fSetDatoDocumento("CTEXTOEXTRA1", Documento.OrderInfo.OrderReference);
                    if (Documento.OrderInfo.PaymentMethodId == "99")
                    {
                        lError = comercial.fSetDatoDocumento("CCANTPARCI", "2");
                        lError = comercial.fSetDatoDocumento("CMETODOPAG", "99");
                    }
                    else
                    {
                        lError = comercial.fSetDatoDocumento("CMETODOPAG", Documento.OrderInfo.PaymentMethodId);
                    }
                    lError = comercial.fGuardaDocumento();
                    oDocumento.IdDocumento = Convert.ToInt32(lIdDocumento);
                }
                oDocumento.Error = Convert.ToString(lError);
            }
            catch
            {
                oDocumento.Error = "99999";
            }
        }

        public int fAgregaProducto(OrderModelProduct Detalle, Parametros oParametros, Configura oConfigura)
        {
            int lError;

            try
            {
                ltProducto.cCodigoProducto = Detalle.ProductSku;
                ltProducto.cNombreProducto = Detalle.ProductName;
                ltProducto.cTipoProducto = (int)comercial.tipoProducto.tipoProductoProducto;
                ltProducto.cFechaAltaProducto = System.DateTime.Now.ToString("MM/dd/yyyy");
                ltProducto.cStatusProducto = (int)comercial.statusProducto.statusProductoActivo;
                ltProducto.cPrecio1 = oConfigura.PreciosconIVA == (int)comercial.TipoProveedorCliente.Cliente ? Math.Round(Convert.ToDouble(Detalle.UnitPriceIncTax), oConfigura.DecimalesPrecioVenta) : Math.Round(Convert.ToDouble(Detalle.UnitPrice), oConfigura.DecimalesPrecioVenta);

                lError = comercial.fAltaProducto(ref lIdProducto, ref ltProducto);
                if (lError == 0)
                {
                    lError = comercial.fEditaProducto();
                    lError = comercial.fSetDatoProducto("CCLAVESAT", oParametros.ClaveSat);
                    lError = comercial.fGuardaProducto();
                }
            }
            catch
            {
                lError = (int)comercial.MensajesError.AltaArticulo;
            }

            return lError;
        }

        public void fAltaMovimiento(ref Documentos oDocumento, OrderModelProduct Detalle, string Lote, Parametros oParametros, Configura oConfigura)
        {
            fAltaMovimiento(ref oDocumento, Detalle, oParametros, oConfigura, false);
        }

        /// <summary>
        /// A line like fAltaMovimiento's that also carries the product's Discount.
        /// </summary>
        public void fAltaMovimientoCDesct(ref Documentos oDocumento, OrderModelProduct Detalle, string Lote, Parametros oParametros, Configura oConfigura)
        {
            fAltaMovimiento(ref oDocumento, Detalle, oParametros, oConfigura, true);
        }

        private void fAltaMovimiento(ref Documentos oDocumento, OrderModelProduct Detalle, Parametros oParametros, Configura oConfigura, bool conDescuento)
        {
            int lError = (int)comercial.TipoDocumentoFisico.Seleccion1;
            string lImpuesto = "CPORCENTAJEIMPUESTO" + oConfigura.NumImpuestoIVA.ToString();
            Double lPorcImpuesto = 0;
            try
            {
                ltMovimiento.aCodProdSer = Detalle.ProductSku;
                ltMovimiento.aCodAlmacen = oParametros.Almacen;
                ltMovimiento.aUnidades = Math.Round(Convert.ToDouble(Detalle.Quantity), oConfigura.DecimalesUnidades);
                ltMovimiento.aPrecio = Math.Round(Convert.ToDouble(Detalle.UnitPrice), oConfigura.DecimalesPrecioVenta);

                if (oConfigura.PreciosconIVA == (int)comercial.TipoProveedorCliente.Cliente)
                {
                    ltMovimiento.aPrecio = Math.Round(Convert.ToDouble(Detalle.UnitPriceIncTax), oConfigura.DecimalesPrecioVenta);
                }
                lError = comercial.fAltaMovimiento(oDocumento.IdDocumento, ref lIdMovimiento, ref ltMovimiento);
                if (lError == 0)
                {
                    lError = comercial.fEditarMovimiento();
                    if (Detalle.UnitPrice != 0)
                    {
                        lPorcImpuesto = Math.Round(((Detalle.UnitPriceIncTax - Detalle.UnitPrice) / Detalle.UnitPrice) * 100, (int)comercial.enteroFijoLongitudes.Longitud2);
                    }
                    lError = comercial.fSetDatoMovimiento(lImpuesto, lPorcImpuesto.ToString());
                    if (conDescuento)
                        lError = comercial.fSetDatoMovimiento("CDESCUENTO1", Math.Round(Detalle.Discount, oConfigura.DecimalesPrecioVenta).ToString());
                    lError = comercial.fGuardaMovimiento();
                }
                oDocumento.Error = lError.ToString();
            }
            catch
            {
                oDocumento.Error = "99999";
            }
        }

        /// <summary>
        /// A missing street or postal code returns DireccionIncompleta before any SDK call. An
        /// empty country becomes "México", an empty exterior number becomes ".".
        /// </summary>
        public int fInsertaDatoDireccion(Documentos oDocumento, OrderModel Documento)
        {
            short lIDCatalogo = (short)comercial.idctipocatalogo.ClienteProveedor;
            int lError;
            var Pais = string.IsNullOrEmpty(Documento.CustomerInfo.Country) ? "México" : Documento.CustomerInfo.Country;
            var NumeroExt = string.IsNullOrEmpty(Documento.CustomerInfo.ExternalNumber) ? "." : Documento.CustomerInfo.ExternalNumber;
            if (string.IsNullOrEmpty(Documento.CustomerInfo.Street) || string.IsNullOrEmpty(Documento.CustomerInfo.PostalCode))
            {
                return (int)comercial.MensajesError.DireccionIncompleta;
            }

            try
            {
                lError = comercial.fBuscaDireccionCteProv(oDocumento.CodigoCliente, lIDCatalogo);
                if (lError == 0)
                {
                    lError = comercial.fEditaDireccion();
                }
                else
                {
                    lError = comercial.fInsertaDireccion();
                    lError = comercial.fSetDatoDireccion("cidcatalogo", oDocumento.IdCliente.ToString());
                    lError = comercial.fSetDatoDireccion("ctipocatalogo", "1");
                    lError = comercial.fSetDatoDireccion("ctipodireccion", "0");
                }
                lError = comercial.fSetDatoDireccion("cNombreCalle", Documento.CustomerInfo.Street);
                lError = comercial.fSetDatoDireccion("cNumeroExterior", NumeroExt);
                lError = comercial.fSetDatoDireccion("cNumeroInterior", string.IsNullOrEmpty(Documento.CustomerInfo.InteriorNumber) ? "" : Documento.CustomerInfo.InteriorNumber);
                lError = comercial.fSetDatoDireccion("cColonia", string.IsNullOrEmpty(Documento.CustomerInfo.Colony) ? "" : Documento.CustomerInfo.Colony);
                lError = comercial.fSetDatoDireccion("cCiudad", string.IsNullOrEmpty(Documento.CustomerInfo.City) ? "" : Documento.CustomerInfo.City);
                lError = comercial.fSetDatoDireccion("cMunicipio", string.IsNullOrEmpty(Documento.CustomerInfo.Municipality) ? "" : Documento.CustomerInfo.Municipality);
                lError = comercial.fSetDatoDireccion("cEstado", string.IsNullOrEmpty(Documento.CustomerInfo.State) ? "" : Documento.CustomerInfo.State);
                lError = comercial.fSetDatoDireccion("cPais", Pais);
                lError = comercial.fSetDatoDireccion("ccodigopostal", Documento.CustomerInfo.PostalCode);
                lError = comercial.fSetDatoDireccion("cTelefono1", string.IsNullOrEmpty(Documento.CustomerInfo.Phone) ? "" : Documento.CustomerInfo.Phone);
                lError = comercial.fGuardaDireccion();
            }
            catch
            {
                lError = (int)comercial.MensajesError.AltaCliente;
            }

            return lError;
        }

        /// <summary>
        /// Writes the order's shipping street and postal code as the customer's shipping address
        /// (address type 1), which replaces the one it had.
        /// </summary>
        public int fInsertaDatoDireccionEnvio(Documentos oDocumento, OrderModel Documento)
        {
            int lError;
            try
            {
                lError = comercial.fInsertaDireccion();
                lError = comercial.fSetDatoDireccion("cidcatalogo", oDocumento.IdCliente.ToString());
                lError = comercial.fSetDatoDireccion("ctipocatalogo", "1");
                lError = comercial.fSetDatoDireccion("ctipodireccion", "1");
                lError = comercial.fSetDatoDireccion("cNombreCalle", Documento.CustomerInfo.ShippingStreet ?? "");
                lError = comercial.fSetDatoDireccion("ccodigopostal", Documento.CustomerInfo.ShippingPostalCode ?? "");
                lError = comercial.fGuardaDireccion();
            }
            catch
            {
                lError = (int)comercial.MensajesError.AltaCliente;
            }

            return lError;
        }

        public Documentos fTimbra(Documentos oDocumento, Parametros oParametros)
        {
            try
            {
                // If the first stamping attempt fails, the document's RFC is replaced with
                // XAXX010101000, saved, and stamped once more.
                var lError = comercial.fEmitirDocumento(oParametros.Factura, oDocumento.Serie, Convert.ToDouble(oDocumento.Folio), oParametros.Certificado, "");
                if (lError != (int)comercial.MensajesError.ExitoTimbrado)
                {
                    lError = comercial.fEditarDocumento();
                    lError = comercial.fSetDatoDocumento("CRFC", "XAXX010101000");
                    lError = comercial.fGuardaDocumento();
                    lError = comercial.fEmitirDocumento(oParametros.Factura, oDocumento.Serie, Convert.ToDouble(oDocumento.Folio), oParametros.Certificado, "");
                }

                if (lError == 0)
                {
                    lError = comercial.fEntregEnDiscoXML(oParametros.Factura, oDocumento.Serie, Convert.ToDouble(oDocumento.Folio), (int)comercial.FormatoEntrega.Xml, "");
                }
                oDocumento.Error = Convert.ToString(lError);
            }
            catch (Exception)
            {
                oDocumento.Error = Convert.ToString((int)comercial.MensajesError.ErrorConexionDatos);
            }

            return oDocumento;
        }
    }
}
