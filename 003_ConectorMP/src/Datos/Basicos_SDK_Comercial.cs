/*
 * Pushes a marketplace order into the commercial SDK: it creates or updates the customer and its
 * address, creates the sales document, adds products and document lines, then stamps the invoice
 * and writes its XML to disk. Every write follows the same SDK pattern: an alta or edit call, then
 * fSetDato calls by field name, then a save. The record structs and ID variables are static, so
 * all instances share them and each call overwrites what the previous one left. fAltaMovimiento
 * needs the IdDocumento that fAltaDocumento stores on the Modelos.Documentos object. Results come
 * back either as an int SDK code or as text in that object's Error.
 */
using System;
using System.Text;
using comercial = SDK_Comercial;
using MarketplaceSchemas.Order;


namespace Datos
{
    class Basicos_SDK_Comercial
    {
        /// <summary>
        /// Record structs filled field by field and passed by ref to the SDK alta calls; because
        /// they are static, a field a call does not assign keeps the value from the previous call.
        /// </summary>
        private static comercial.tDocumento ltDocumento;
        private static comercial.tMovimiento ltMovimiento;
        private static comercial.tClientesProv ltClienteProv;
        private static comercial.tProducto ltProducto;
        /// <summary>
        /// Receive the new record IDs from the alta calls through ref; only lIdDocumento is read
        /// back, into oDocumento.IdDocumento.
        /// </summary>
        private static int lIdDocumento;
        private static int lIdMovimiento;
        private static int lIdClienteProv;
        private static int lIdProducto;
        private static StringBuilder lSerie = new StringBuilder();
        private static StringBuilder lFolio = new StringBuilder();
        private static StringBuilder sMensaje = new StringBuilder();
        private Genericos genericos = new Genericos();

        /// <summary>
        /// Creates the customer from the order's CustomerInfo, then reopens it to set CFDI use,
        /// payment method and email. Each SDK call overwrites lError, so the value returned is the
        /// alta's own code if the alta failed, or the code from fGuardaCteProv if it succeeded.
        /// </summary>
        public int fAgregaClienteProv(OrderModel Documento)
        {
            int lError = 0;

            try
            {
                var RazonSocial = Documento.CustomerInfo.Fullname;
                ltClienteProv.cCodigoCliente = Documento.CustomerInfo.ClientCode;
                ltClienteProv.cRFC = Documento.CustomerInfo.Rfc;
                ltClienteProv.cRazonSocial = RazonSocial;
                // Dates go to the SDK as month/day/year text with a four-digit year; every alta in
                // this class uses the same format.
                ltClienteProv.cFechaAlta = System.DateTime.Now.ToString("MM/dd/yyyy");
                ltClienteProv.cTipoCliente = (int)comercial.TipoProveedorCliente.Cliente;
                ltClienteProv.cNombreMoneda = "Peso Mexicano";
                
                lError = comercial.fAltaCteProv(ref lIdClienteProv, ref ltClienteProv);
                // The extra fields are only set when the alta returned 0; a nonzero code is
                // returned unchanged.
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
                // Any exception, such as one from a null CustomerInfo or OrderInfo, becomes the
                // AltaCliente code instead of propagating.
                lError =(int)comercial.MensajesError.AltaCliente;
            }

            return lError;
        }
        
        /// <summary>
        /// Updates name, CFDI use, RFC and email. No client code is passed to the SDK here, so
        /// which record fEditaCteProv opens depends on earlier SDK calls. Returns the
        /// fGuardaCteProv code, or ModificarCliente on an exception.
        /// </summary>
        public int fModificaClienteProv(OrderModel Documento)
        {
            int lError =  0;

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
                lError =(int)comercial.MensajesError.ModificarCliente;
            }

            return lError;
        }
       
        /// <summary>
        /// Creates the sales document for an order and reports through oDocumento. ID gets the
        /// order Id, and IdDocumento gets the new SDK ID only when the alta returned 0. Error gets
        /// the last SDK code as text, or "99999" on an exception.
        /// </summary>
        public void fAltaDocumento(ref Modelos.Documentos oDocumento, OrderModel Documento, Modelos.Parametros oParametros, int Tipo)
        { 
            var lError = (int)comercial.TipoDocumentoFisico.Seleccion1;

            try
            {
                
                oDocumento.ID = Documento.Id.ToString();
               
                // Tipo 3 selects the Nota concept code; any other value selects Factura.
                ltDocumento.aCodConcepto = Tipo == 3 ? oParametros.Nota : oParametros.Factura;
                ltDocumento.aCodigoCteProv = oDocumento.CodigoCliente;
                ltDocumento.aReferencia = Documento.Id.ToString() ;
                ltDocumento.aNumMoneda = (int)comercial.MonedasENTERO.MonedaNacional;
                ltDocumento.aFecha = System.DateTime.Now.ToString("MM/dd/yyyy");
                lError = comercial.fAltaDocumento(ref lIdDocumento, ref ltDocumento);                
                if (lError == 0)
                {
                    lError = comercial.fEditarDocumento();
                    lError = comercial.fSetDatoDocumento("CTEXTOEXTRA1", Documento.OrderInfo.OrderReference);
                    // A payment method of "99" also sets CCANTPARCI to "2"; any other method is
                    // copied through unchanged.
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

        /// <summary>
        /// Creates a product from an order line, using the SKU as its code, then sets its SAT key
        /// from oParametros.ClaveSat. Returns the alta code if the alta failed, otherwise the save
        /// code; an exception gives AltaArticulo.
        /// </summary>
        public int fAgregaProducto(OrderModelProduct Detalle, Modelos.Parametros oParametros, Modelos.Configura oConfigura)
        {
            int lError;

            try
            {
                ltProducto.cCodigoProducto = Detalle.ProductSku;
                ltProducto.cNombreProducto = Detalle.ProductName;
                ltProducto.cTipoProducto = (int)comercial.tipoProducto.tipoProductoProducto;
                ltProducto.cFechaAltaProducto =  System.DateTime.Now.ToString("MM/dd/yyyy");
                ltProducto.cStatusProducto = (int)comercial.statusProducto.statusProductoActivo;
                // The tax-inclusive price is used when PreciosconIVA equals the int value of
                // TipoProveedorCliente.Cliente. Math.Round uses banker's rounding by default, so
                // with 2 decimals 10.456 becomes 10.46.
                ltProducto.cPrecio1 = oConfigura.PreciosconIVA == (int)comercial.TipoProveedorCliente.Cliente ? Math.Round( Convert.ToDouble(Detalle.UnitPriceIncTax), oConfigura.DecimalesPrecioVenta) : Math.Round( Convert.ToDouble(Detalle.UnitPrice), oConfigura.DecimalesPrecioVenta);
                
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

        /// <summary>
        /// Adds one line to the document whose ID is in oDocumento.IdDocumento, so fAltaDocumento
        /// must have set it first. The result goes to oDocumento.Error as text, or "99999" on an
        /// exception.
        /// </summary>
        public void fAltaMovimiento(ref Modelos.Documentos oDocumento, OrderModelProduct Detalle, string Lote, Modelos.Parametros oParametros, Modelos.Configura oConfigura)
        {
            int lError = (int)comercial.TipoDocumentoFisico.Seleccion1;
            // The tax field name is built from the configured tax slot; for example,
            // NumImpuestoIVA 1 gives CPORCENTAJEIMPUESTO1.
            string lImpuesto = "CPORCENTAJEIMPUESTO" + oConfigura.NumImpuestoIVA.ToString();
            Double lPorcImpuesto = 0;
            try
            {                
                ltMovimiento.aCodProdSer = Detalle.ProductSku;
                ltMovimiento.aCodAlmacen = oParametros.Almacen;
                // Quantity is rounded to DecimalesUnidades with banker's rounding; for example,
                // 2.5 with 0 decimals becomes 2.
                ltMovimiento.aUnidades = Math.Round( Convert.ToDouble(Detalle.Quantity), oConfigura.DecimalesUnidades);
                // The pre-tax price is the default. When PreciosconIVA matches, as for the
                // catalogue price, the tax-inclusive price replaces it.
                ltMovimiento.aPrecio = Math.Round( Convert.ToDouble(Detalle.UnitPrice), oConfigura.DecimalesPrecioVenta);

                if (oConfigura.PreciosconIVA == (int)comercial.TipoProveedorCliente.Cliente)
                {
                    ltMovimiento.aPrecio = Math.Round( Convert.ToDouble(Detalle.UnitPriceIncTax), oConfigura.DecimalesPrecioVenta);
                }            
                lError = comercial.fAltaMovimiento(oDocumento.IdDocumento, ref lIdMovimiento, ref ltMovimiento);
                if (lError == 0)
                {
                    lError = comercial.fEditarMovimiento();
                    // The tax rate is derived from the two prices. A zero pre-tax price skips the
                    // division, so 0 is sent. Example: UnitPrice 100 and UnitPriceIncTax 116 give
                    // (16 / 100) * 100 = 16.
                    if (Detalle.UnitPrice != 0)
                    {
                        lPorcImpuesto = Math.Round(((Detalle.UnitPriceIncTax - Detalle.UnitPrice) / Detalle.UnitPrice) * 100,(int)comercial.enteroFijoLongitudes.Longitud2);
                    }
                    // Double.ToString() uses the current culture, so the decimal separator sent
                    // follows the machine's settings.
                    lError = comercial.fSetDatoMovimiento(lImpuesto, lPorcImpuesto.ToString());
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
        /// Creates or updates the customer's address from CustomerInfo. Street and postal code are
        /// required: if either is null or empty, DireccionIncompleta is returned before any SDK
        /// call. Returns the save code, or AltaCliente on an exception.
        /// </summary>
        public int fInsertaDatoDireccion(Modelos.Documentos oDocumento, OrderModel Documento)
        {
            short lIDCatalogo = (short)comercial.idctipocatalogo.ClienteProveedor;
            int lError;
            // An empty country defaults to "México" and an empty exterior number to "."; other
            // optional fields are sent as empty strings.
            var Pais = string.IsNullOrEmpty(Documento.CustomerInfo.Country) ? "México" : Documento.CustomerInfo.Country;
            var NumeroExt = string.IsNullOrEmpty(Documento.CustomerInfo.ExternalNumber) ? "." :Documento.CustomerInfo.ExternalNumber;
            if (string.IsNullOrEmpty(Documento.CustomerInfo.Street) || string.IsNullOrEmpty(Documento.CustomerInfo.PostalCode))
            {
                return (int)comercial.MensajesError.DireccionIncompleta;
            }

            try
            {

                // Looks up an address by client code. A result of 0 means one was found and is
                // opened for editing. Any other code inserts a new address tied to
                // oDocumento.IdCliente.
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
                lError =(int)comercial.MensajesError.AltaCliente;
            }

            return lError;
        }

        /// <summary>
        /// Stamps the document identified by the Factura concept, Serie and Folio with the
        /// configured certificate; Folio is parsed as a double, so it must be numeric text. If the
        /// first emission does not return ExitoTimbrado, the document's RFC is set to a fixed
        /// value, saved, and emitted once more. The XML is written to disk only when the final code
        /// is 0. An exception yields ErrorConexionDatos, and the same oDocumento is returned with
        /// Error set.
        /// </summary>
        public Modelos.Documentos fTimbra(Modelos.Documentos oDocumento, Modelos.Parametros oParametros)
        {
            try
            {
                var lError = comercial.fEmitirDocumento(oParametros.Factura, oDocumento.Serie, Convert.ToDouble(oDocumento.Folio), oParametros.Certificado,"");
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
            catch(Exception)
            {
                oDocumento.Error = Convert.ToString((int)comercial.MensajesError.ErrorConexionDatos);
            }

            return oDocumento;
        }
       
    }
}
