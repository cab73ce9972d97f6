/*
 * Turns web-store orders into sales documents in the Comercial system through its SDK, writing a
 * log file for each order. InicializaSDK is a separate static step that points the process at the
 * installed system and sets the SDK's product name. fLeeDocumentos opens a session and the
 * company, then makes two passes over the orders the store returns. For each order it resolves or
 * creates the client, updates addresses, and checks SQL for an existing document. If none exists
 * it creates the header, products and movements, optionally stamps the document, and reports back
 * to the store. The company stays open for the whole run and is closed on every exit path after it
 * is opened.
 */
using ConectorMP.Helpers;
using ConectorMP.Modelos;
using ConectorMP.Servicios;
using MarketplaceSchemas.Order;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ConectorMP.Datos
{
    /// <summary>
    /// Holds the client service and a flag that tells the caller to re-enable its process button;
    /// both are set by fLeeDocumentos.
    /// </summary>
    public class Principal
    {
        /// <summary>
        /// Created anew at the start of each fLeeDocumentos call from that call's parameters, so it
        /// is null before the first run.
        /// </summary>
        public ClienteServicio clienteServicio;
        /// <summary>
        /// Set to true only when no cached cloud account is found; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool btnProcesarConectorEnabled;

        #region Inicializa Sistema Comercial
        /// <summary>
        /// Returns an empty string on success; otherwise it returns the SDK error text or the
        /// exception text, so callers test for emptiness rather than catching.
        /// </summary>
        public static string InicializaSDK(Parametros oParametros)
        {
            int iRes;
            string sReturn = "";
            string sRegistry = "";
            // Fixed 256-character buffer; the same size is passed to fError so the SDK knows how
            // much it may write.
            StringBuilder sError = new StringBuilder(256);

            sRegistry = @"SOFTWARE\\Computación en Acción, SA CV\\CONTPAQ I COMERCIAL";
            try
            {

                // The working directory must be the system's base folder, read from the registry,
                // before the SDK calls below; a missing key or value throws and ends up in the
                // catch as the returned text.
                Directory.SetCurrentDirectory(Registry.LocalMachine.OpenSubKey(sRegistry).GetValue("DirectorioBase").ToString());

                // The session is opened before fSetNombrePAQ; only the result of fSetNombrePAQ is
                // checked.
                SDK_Comercial.fInicioSesionSDK(oParametros.UsuarioComercial, oParametros.PasswordComercial);
                iRes = SDK_Comercial.fSetNombrePAQ("CONTPAQ I COMERCIAL");
                if (iRes != 0)
                {
                    // Turns the nonzero result code into readable text inside sError.
                    SDK_Comercial.fError(Convert.ToInt32(iRes), sError, 256);
                    sReturn = sError.ToString();
                }

            }
            catch (System.Exception ex)
            {
                sReturn = Convert.ToString(ex).Replace(@"Laura Medina\Zoho Docs", "Ruta");
            }


            return sReturn;

        }
        #endregion Inicializa Sistema Comercial
        // ===============================================
        // Función: fLeeDocumentos
        // Entradas: parámetros del conector y bitácora del proceso
        // Salida: nada
        // Descripción: Función que lee los pedidos de la tienda web
        // y los da de alta como documentos utilizando el SDK de Comercial.
        // se graban datos en la bitacora
        // ===============================================

        public void fLeeDocumentos(Parametros oParametros, string bitacoraProceso)
        {
            // fechaHora and nombreArchivoBitacora are rebuilt for every order, so each order logs
            // to its own file and the process log only gets the startup errors.
            string fechaHora = string.Empty, nombreArchivoBitacora = string.Empty;
            int iRes;
            // sPalabra is reused for every SDK field read below; each read overwrites it before it
            // is converted.
            StringBuilder sPalabra = new StringBuilder(256);
            StringBuilder sError = new StringBuilder(256);

            Configura oConfiguraWeb = new Configura();
            Documentos oDocumentos = new Documentos();

            // One helper instance serves every order of both passes.
            Basicos_SDK_Comercial oSDK_Comercial = new Basicos_SDK_Comercial();
            clienteServicio = new ClienteServicio(oParametros);

            #region Inicializa credenciales del SDK

            // The SDK session must exist before fAbreEmpresa; if opening the company fails the
            // method returns with nothing to close.
            SDK_Comercial.fInicioSesionSDKCONTPAQi(oParametros.UsuarioComercial, oParametros.PasswordComercial);
            iRes = SDK_Comercial.fAbreEmpresa(oParametros.DirectorioEmpresa);
            if (iRes != 0)
            {
                SDK_Comercial.fError(Convert.ToInt32(iRes), sError, 256);
                // Failure is both logged to the process log and shown to the user, then the whole
                // run stops.
                Genericos.fImprimeBitacora(bitacoraProceso, "Error al abrir la empresa: " + sError, "0");
                MessageBox.Show("Error al abrir la empresa: " + sError);
                return;
            }

           iRes = SDK_Comercial.fInicializaLicenseInfo(6);
            #endregion inicializa sistema comercial
            // Lee_ParametrosComercial signals a query failure with "#"; the company is closed
            // before returning because it is already open here.
            if (Genericos.Lee_ParametrosComercial(oParametros, ref oConfiguraWeb) == "#")
            {
                SDK_Comercial.fCierraEmpresa();

                Genericos.fImprimeBitacora(bitacoraProceso, "Error al consultar los parámetros de la Empresa.  Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json", "0");
                MessageBox.Show("Error al abrir los parámetros de la Empresa, revise la bitácora ");

                return;
            }

            // With no cached account the store cannot be reached, so the run stops after flagging
            // the button for re-enabling and closing the company.
            if (TokenCacheHelper.GetAccounts() == null)
            {
                btnProcesarConectorEnabled = true;

                SDK_Comercial.fCierraEmpresa();

                Genericos.fImprimeBitacora(bitacoraProceso, "No fue posible sincronizar tu información, favor de iniciar sesión con tu Cuenta CONTPAQi® Nube.", "0");
                MessageBox.Show("No fue posible sincronizar tu información, favor de iniciar sesión con tu Cuenta CONTPAQi® Nube.");

                return;
            }
            int vuelta = 0;
            #region ciclo de documentos por lectura WEB 
            // Two passes over the store orders: pass 0 reads orders of registered customers, pass
            // 1 reads walk-in orders; vuelta is also handed to the reader, the document lookup and
            // ActualizaEcommerce, so it must stay 0 or 1.
            while (vuelta < 2)
            {

                // Orders are fetched again for each pass; the pass number decides which set is
                // returned.
                OrderModel[] ordenes = Genericos.Lectura_WEB(oParametros, oConfiguraWeb, bitacoraProceso, vuelta);

                for (int i = 0; i < ordenes.Length; i++)
                {
                    OrderModel oOrderModel = ordenes[i];

                    if (oDocumentos != null)
                        oDocumentos = null;

                    oDocumentos = new Documentos();
                    // Timestamp in day_month_year_hourminutesecond form keeps log files of the
                    // same order apart between runs.
                    fechaHora = DateTime.Now.ToString("dd_MM_yyyy_HHmmss");

                    // Creating and closing the writer leaves an empty file at this path; the same
                    // path is then kept in nombreArchivoBitacora and every later message of this
                    // order is logged there.
                    StreamWriter bitacora = new StreamWriter(Application.StartupPath + "\\Bitacora\\Bitacora " + oOrderModel.Id + "_" + fechaHora + ".txt");
                    bitacora.Close();
                    nombreArchivoBitacora = Application.StartupPath + "\\Bitacora\\Bitacora " + oOrderModel.Id + "_" + fechaHora + ".txt";
                    #region buscar o alta del documento
                    // The currency code is needed for the foreign-currency checks below, so an
                    // order without one is skipped before any client work.
                    if (string.IsNullOrEmpty(oOrderModel.OrderInfo.CurrencyCode))
                    {
                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error: documento no cuenta con CurrencyCode. Documento:" + oOrderModel.Id, "0");
                        continue;
                    }

                    #region asignar cliente
                    // Walk-in orders all go to the one counter client code from the parameters and
                    // never create or update a client.
                    if (vuelta == 1) // documento de mostrador
                    {
                        oDocumentos.CodigoCliente = oParametros.Mostrador;
                        if (!oOrderModel.OrderInfo.CurrencyCode.Trim().Equals("MXN"))
                        {
                            // For a non-MXN order the counter client is given the foreign currency
                            // first; a response containing 99999 or 99998 skips the order.
                            string respuestaMoneda = clienteServicio.AsignarMonedaExtranjeraCliente(oOrderModel, nombreArchivoBitacora);
                            if (respuestaMoneda.Contains("99999")) continue;
                            if (respuestaMoneda.Contains("99998")) continue;
                        }
                    }
                    else // documento de cliente registrado
                    {
                        #region buscar nombre del cliente por RFC y alta de cliente

                        // Empty means "no client found yet"; later steps test for string.Empty to
                        // choose between creating and updating.
                        oDocumentos.CodigoCliente = string.Empty;
                        // Se buscara al cliente que por RFC y se tomara como base

                        if (!oOrderModel.CustomerInfo.CountryId.Equals(Defaults.countryMexico))
                        {
                            // Only for customers outside Mexico is the client looked up by RFC;
                            // quotes are doubled and a null RFC becomes empty, and the newest
                            // active match by registration date wins.
                            string sClient = Genericos.Lectura_SQL(oParametros,
                                "select TOP 1 CCODIGOCLIENTE from admClientes where CRFC = '" + (oOrderModel.CustomerInfo.Rfc ?? string.Empty).Replace("'", "''") + "' and cestatus = 1  ORDER BY CRFC, CFECHAALTA DESC", "CCODIGOCLIENTE");
                            // "#" is how Lectura_SQL reports a failed query; the order is skipped
                            // but the run continues.
                            if (sClient == "#")
                            {
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al buscar el cliente. Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json " + oOrderModel.CustomerInfo.Rfc, "0");
                                continue;
                            }
                            // A null result means no matching client, so CodigoCliente stays
                            // empty.
                            if (sClient != null)
                                oDocumentos.CodigoCliente = sClient;
                        }

                        // Either branch yields the order's own ClientCode value: when the RFC
                        // match equals it that string is used, otherwise the order's code is
                        // taken.
                        var clientCode = oDocumentos.CodigoCliente.Equals(oOrderModel.CustomerInfo.ClientCode) ?
                                                                                                                 oDocumentos.CodigoCliente : oOrderModel.CustomerInfo.ClientCode;
                        // Reads the client-code mask so an over-long code is rejected before the
                        // SDK is asked to create it.
                        var mascarillaClientes = Genericos.Lectura_SQL(oParametros,
                            "SELECT TOP 1 CMASCARILLACLIENTES FROM [dbo].[admParametros]", "CMASCARILLACLIENTES");

                        // If the mask cannot be read the length check is skipped and the order
                        // goes on.
                        if (mascarillaClientes != "#")
                        {
                            // A code may be at most two characters shorter than the mask; for a
                            // 12-character mask a 10-character code passes and an 11-character one
                            // skips the order.
                            if (clientCode.Length > mascarillaClientes.Length - 2)
                            {
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al crear el cliente de la orden " + oOrderModel.Id + ". El codigo del cliente " + clientCode
                                                                                                        + " no puede ser creado en comercial por la longitud, ajustar la mascarilla del cliente '" + mascarillaClientes + "' en comercial.", "0");
                                continue;
                            }
                        }

                        // Searching also selects the client in the SDK; the result decides between
                        // the create and update branches below.
                        iRes = SDK_Comercial.fBuscaCteProv(clientCode);
                        // A new client is created only when the RFC lookup found nothing and the
                        // SDK has no client with clientCode; all other cases take the update
                        // branch.
                        if (oDocumentos.CodigoCliente == string.Empty && iRes != 0)
                        {
                            oDocumentos.CodigoCliente = oOrderModel.CustomerInfo.ClientCode;
                            // The numeric result is kept as text; "0" means success and any other
                            // value skips the order after logging.
                            oDocumentos.Error = oSDK_Comercial.fAgregaClienteProv(oOrderModel, oParametros).ToString();

                            if (oDocumentos.Error != "0")
                            {
                                // For 99999 and 88888 the log shows the code's own message, with
                                // the order currency named for 88888; other codes are logged with
                                // the code itself.
                                if (oDocumentos.Error == "99999" || oDocumentos.Error == "88888")
                                {
                                    string sMensajeBitacora = oDocumentos.Error == "88888" ? "Error al crear el cliente La moneda de la orden:" + oOrderModel.OrderInfo.CurrencyCode + ", no se encuentra registrada en el catalogo de monedas de CONTPAQi Comercial Premium. " :
                                                                                            "Error[Conector] al crear el cliente ";
                                    Genericos.fImprimeBitacora(nombreArchivoBitacora, sMensajeBitacora + oOrderModel.CustomerInfo.Rfc, "0");
                                    continue;
                                }
                                else
                                {
                                    Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al crear el cliente " + oOrderModel.CustomerInfo.Rfc, oDocumentos.Error);
                                }
                                continue;
                            }
                            else
                            {
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "Se creó el cliente " + oDocumentos.CodigoCliente + " - " + oOrderModel.CustomerInfo.Fullname
                                    + " RFC " + oOrderModel.CustomerInfo.Rfc, "0");
                            }
                        }
                        else
                        {
                            // Only an empty code is replaced, so a client found by RFC keeps that
                            // code.
                            if (oDocumentos.CodigoCliente == string.Empty)
                            {
                                oDocumentos.CodigoCliente = clientCode;
                            }

                            // The order's ClientCode is overwritten with the resolved code before
                            // the order is passed to the currency and modify calls below.
                            oOrderModel.CustomerInfo.ClientCode = clientCode;

                            // Re-selects the client by the final code; its result gates the
                            // foreign-currency assignment.
                            iRes = SDK_Comercial.fBuscaCteProv(oDocumentos.CodigoCliente);
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "El cliente ya está dado de alta, se actualizará el RFC y Razón social " + oDocumentos.CodigoCliente, "0");

                            // Foreign currency is assigned only when the client was found; a 99999
                            // or 99998 response skips the order.
                            if (iRes == 0 && !oOrderModel.OrderInfo.CurrencyCode.Trim().Equals("MXN"))
                            {
                                string respuestaMoneda = clienteServicio.AsignarMonedaExtranjeraCliente(oOrderModel, nombreArchivoBitacora);
                                if (respuestaMoneda.Contains("99999")) continue;
                                if (respuestaMoneda.Contains("99998")) continue;
                            }

                            // A failed update is only logged: the order goes on with the client
                            // data already in Comercial.
                            oDocumentos.Error = oSDK_Comercial.fModificaClienteProv(oOrderModel, oParametros).ToString();

                            if (oDocumentos.Error != "0")
                            {
                                if (oDocumentos.Error == "99999")
                                {
                                    Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al actualizar los datos del cliente, se utilizarán los del sistema Comercial " + oDocumentos.CodigoCliente, "0");

                                }
                                else
                                {
                                    Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al actualizar los datos del cliente, se utilizarán los del sistema Comercial " + oDocumentos.CodigoCliente, oDocumentos.Error);

                                }
                            }
                            else
                            {
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "Se actualizó el cliente " + oDocumentos.CodigoCliente + " - " + oOrderModel.CustomerInfo.Fullname
                                    + " RFC " + oOrderModel.CustomerInfo.Rfc, "0");
                            }
                        }
                        #endregion alta de cliente
                    }
                    #endregion asignar cliente
                    #region ubicar cliente para carga de datos
                    // Se toma el cliente para cargarlo 
                    iRes = SDK_Comercial.fBuscaCteProv(oDocumentos.CodigoCliente);
                    // Selects the client by the final code; if it cannot be found the order is
                    // skipped, otherwise its internal id is read for the document.
                    if (iRes == 0)
                    {
                        // The id comes back as text in sPalabra and is converted to the integer
                        // the document needs.
                        iRes = SDK_Comercial.fLeeDatoCteProv("cIdClienteProveedor", sPalabra, 256);
                        oDocumentos.IdCliente = Convert.ToInt32(sPalabra.ToString());
                    }
                    else
                    {
                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "No existe el cliente " + oDocumentos.CodigoCliente, iRes.ToString());
                        continue;
                    }
                    #endregion ubicar cliente para carga de datos
                    #region datos de la direccion fiscal
                    // Only registered-customer orders update the fiscal address; a failure is
                    // logged and the order still goes on.
                    if (vuelta == 0)
                    {
                        iRes = oSDK_Comercial.fInsertaDatoDireccion(oDocumentos, oOrderModel);
                        if (iRes != 0)
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "No se pudo actualizar el domicilio fiscal " + oDocumentos.CodigoCliente, "0");
                        else
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "Se actualizó el domicilio fiscal del cliente  " + oDocumentos.CodigoCliente, "0");
                    }
                    #endregion datos de la direccion fiscal
                    // The shipping address is written in both passes, as soon as the order has a
                    // street or a postal code.
                    if (!string.IsNullOrEmpty(oOrderModel.CustomerInfo.ShippingStreet) || !string.IsNullOrEmpty(oOrderModel.CustomerInfo.ShippingPostalCode))
                    {
                        iRes = oSDK_Comercial.fInsertaDatoDireccionEnvio(oDocumentos, oOrderModel);
                        if (iRes != 0)
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "No se pudo actualizar la dirección de envío " + oDocumentos.CodigoCliente, "0");
                        else
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "Se actualizó dirección de envío del cliente  " + oDocumentos.CodigoCliente, "0");
                    }

                    #region validar si el documento existe en el sistema comercial
                    // Looks for an applied document whose reference is the order Id and whose
                    // concept is the invoice concept in pass 0 or the note concept in pass 1; the
                    // Id is quote-escaped.
                    string sDocumento = Genericos.Lectura_SQL(oParametros,
                                "select TOP 1 cIdDocumento from admDocumentos D left join admConceptos C " +
                                "on C.cIdConceptoDocumento = D.cIdConceptoDocumento where cReferencia = '" +
                                oOrderModel.Id.ToString().Replace("'", "''") + "' and cafectado = 1 " +
                                "and C.cCodigoConcepto = '" +
                                (vuelta == 1 ? oParametros.Nota : oParametros.Factura) + "'", "CIDDOCUMENTO");
                    // id del concepto
                    if (sDocumento == "#")
                    {
                        // A failed lookup skips the order so it cannot be created twice by
                        // mistake.
                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al buscar el documento.  Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json ", "0");
                        continue;
                    }
                    else if (sDocumento != string.Empty)
                    {
                        // An existing document is never created again; its folio and series are
                        // read so the store can be updated with them.
                        oDocumentos.IdDocumento = Convert.ToInt32(sDocumento);

                        oDocumentos.ID = oOrderModel.Id.ToString();
                        // Selecting the document by id is needed before fLeeDatoDocumento can read
                        // its fields.
                        iRes = SDK_Comercial.fBuscarIdDocumento(oDocumentos.IdDocumento);
                        iRes = SDK_Comercial.fLeeDatoDocumento("cFolio", sPalabra, 256);
                        // The folio is read as text, parsed as a number and rounded to one decimal
                        // before being stored back as text.
                        oDocumentos.Folio = Math.Round(Convert.ToDouble(sPalabra.ToString()), 1).ToString();

                        iRes = SDK_Comercial.fLeeDatoDocumento("cSerieDocumento", sPalabra, 256);
                        oDocumentos.Serie = sPalabra.ToString();

                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "El Documento " + oOrderModel.Id
                                                                        + " pertenece al folio: " + oDocumentos.Serie + oDocumentos.Folio, "0");

                        // For registered customers the digital-folio state decides whether and how
                        // the existing document is synced.
                        if (vuelta == 0) // documento de cliente registrado conectorMP
                        {
                            // Reads the stamping state of the existing document from its
                            // digital-folio record.
                            string sEstadoFolio = Genericos.Lectura_SQL(oParametros,
                                "select TOP 1 cEstado from admFoliosDigitales where CIDDOCTO = " +
                                oDocumentos.IdDocumento.ToString(), "cEstado");
                            // A failed state query skips the order without syncing.
                            if (sEstadoFolio == "#")
                            {
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al buscar el documento.  Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json ", "0");
                                continue;
                            }
                            // A document without a digital-folio record is not stamped, as state 0.
                            int estadoFolio = sEstadoFolio == string.Empty ? 0 : Convert.ToInt32(sEstadoFolio);

                            // In state 4 the XML is written to disk before the store is updated;
                            // the export uses the invoice concept.
                            if (estadoFolio == 4)
                            {
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "El documento ya existe y será sincronizado en el Dramelin", "0");
                                iRes = SDK_Comercial.fEntregEnDiscoXML(oParametros.Factura, oDocumentos.Serie, Convert.ToDouble(oDocumentos.Folio), 0, "");
                                oDocumentos = Genericos.ActualizaEcommerce(oParametros, oDocumentos, oConfiguraWeb, vuelta, nombreArchivoBitacora);
                            }

                            // States 0 and 1 are synced too; any other state only gets the folio
                            // log line and the order ends at the continue below.
                            if (estadoFolio == 0 || estadoFolio == 1)
                            {
                                string sTimbrar = oParametros.Timbrar;
                                // ActualizaEcommerce sees Timbrar as "0" for this call only; the
                                // saved value is restored right after so later orders keep the
                                // configured setting.
                                oParametros.Timbrar = "0";
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "El documento ya existe y será sincronizado en el Dramelin", "0");
                                oDocumentos = Genericos.ActualizaEcommerce(oParametros, oDocumentos, oConfiguraWeb, vuelta, nombreArchivoBitacora);
                                oParametros.Timbrar = sTimbrar;
                            }

                        }
                        else
                        {
                            // Walk-in documents that already exist are synced with no folio-state
                            // check.
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "El documento ya existe y será sincronizado en el Dramelin", "0");
                            oDocumentos = Genericos.ActualizaEcommerce(oParametros, oDocumentos, oConfiguraWeb, vuelta, nombreArchivoBitacora);
                        }

                        // Every order with an existing document ends here, so the creation code
                        // below only runs for new ones.
                        continue;
                    }
                    #endregion validar si el documento existe en el sistema comercial
                    #region alta del documento
                    // se inicia el proceso de alta del documento
                    oSDK_Comercial.fAltaDocumento(ref oDocumentos, oOrderModel, oParametros, vuelta);

                    // Si el resultado es diferente de cero hubo un error en la carga del documento
                    // se aborta la operación y se pase al siguiente documento
                    if (oDocumentos.Error != "0")
                    {
                        // 99999 and 55555 get the code's own message, with the order currency
                        // named for 55555; other codes go to the log with the code itself.
                        if (oDocumentos.Error == "99999" || oDocumentos.Error == "55555")
                        {
                            string sMensajeBitacora = oDocumentos.Error == "55555" ? "Error al crear el documento, la moneda de la orden:" + oOrderModel.OrderInfo.CurrencyCode + ", no se encuentra registrada en el catalogo de monedas de CONTPAQi Comercial Premium. " :
                                                                                    "Error al crear el documento  ";

                            Genericos.fImprimeBitacora(nombreArchivoBitacora, sMensajeBitacora + oOrderModel.Id, "0");
                        }
                        else
                        {
                            // Error 130212 gets a message about a client already holding documents
                            // in another foreign currency; any other code gets the generic one.
                            string sMensajeBitacora = oDocumentos.Error.Equals("130212") ? "[Ya se encuentra un documento registrado en otra moneda extranjera, intente cambiar la moneda del cliente en el sistema comercial] Documento(" + oOrderModel.OrderInfo.CurrencyCode + "): " :
                                                                                     "Error al crear el documento: ";

                            Genericos.fImprimeBitacora(nombreArchivoBitacora, sMensajeBitacora
                                                                            + oOrderModel.Id, oDocumentos.Error);
                        }
                        // After a failed header no movements are added and the store is not
                        // updated; the order simply ends.
                        oDocumentos.Error = iRes.ToString();
                    }
                    else
                    {
                        #region pasar los datos del documento a la estructura


                        // Selects the new document by the id fAltaDocumento stored, so its folio
                        // and series can be read as for existing ones.
                        iRes = SDK_Comercial.fBuscarIdDocumento(oDocumentos.IdDocumento);
                        iRes = SDK_Comercial.fLeeDatoDocumento("cFolio", sPalabra, 256);
                        oDocumentos.Folio = Math.Round(Convert.ToDouble(sPalabra.ToString()), 1).ToString();
                        iRes = SDK_Comercial.fLeeDatoDocumento("cSerieDocumento", sPalabra, 256);
                        oDocumentos.Serie = sPalabra.ToString();

                        // The header log line records the order currency next to the order Id.
                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "Se creó el encabezado del documento ["+ oOrderModel.OrderInfo.CurrencyCode + "]" + oOrderModel.Id, "0");

                        #region ciclo de conceptos
                        // una vez que el documento esta creado se procede a crear los movimientos
                        // esto se hace por medio de los datos obtenidos de la orden
                        foreach (var producto in oOrderModel.OrderProducts)
                        {
                            // se busca si el articulo esta en la base de datos
                            // en funcion del sku o la clave del producto
                            // y si no existe se da de alta

                            iRes = SDK_Comercial.fBuscaProducto(producto.ProductSku);
                            // A SKU unknown to the SDK is created on the fly before its movement
                            // is added.
                            if (iRes != 0)
                            {

                                iRes = oSDK_Comercial.fAgregaProducto(producto, oParametros, oConfiguraWeb);

                                if (iRes != 0)
                                {
                                    // Traced: 201601 logs the SAT unit message, -237736448 logs
                                    // the plain creation error, and any other nonzero code logs
                                    // that the product could not be generated.
                                    if (iRes.Equals(201601) || !iRes.Equals(-237736448))
                                    {
                                        if (iRes == 201601)
                                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al crear el producto " + producto.ProductName + " SKU(" + producto.ProductSku + "). por inconsistencia en la Unidad de peso y medida SAT.", "0");
                                        else
                                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "El producto SKU(" + producto.ProductSku + ") no pudo ser generado", "0");
                                    }
                                    else
                                    {
                                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al crear el producto " + producto.ProductSku, "0");
                                    }
                                    // Storing the code as the error makes the check after the loop
                                    // delete the half-built document.
                                    oDocumentos.Error = iRes.ToString();
                                    // Stops adding lines; the remaining products of this order are
                                    // not processed.
                                    break;
                                }
                            }
                            // agrega los renglones del documento
                            if (producto.Discount == 0)
                                oSDK_Comercial.fAltaMovimiento(ref oDocumentos, producto, string.Empty, oParametros, oConfiguraWeb);
                            else
                                oSDK_Comercial.fAltaMovimientoCDesct(ref oDocumentos, producto, string.Empty, oParametros, oConfiguraWeb);

                            // si hubo error terminamos el ciclo
                            if (oDocumentos.Error != "0")
                            {
                                // Both branches stop the loop; they differ only in whether the
                                // error code is passed to the log.
                                if (oDocumentos.Error == "99999")
                                {
                                    Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al crear el movimiento del documento  " + oOrderModel.Id + " " + producto.ProductSku, "0");
                                    break;
                                }
                                else
                                {
                                    Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al crear el movimiento del documento " + oOrderModel.Id + " " + producto.ProductSku, oDocumentos.Error);
                                    break;
                                }
                            }
                            else
                            {
                                // Each successful line is logged separately, so the log shows how
                                // far an order got.
                                Genericos.fImprimeBitacora(nombreArchivoBitacora, "Se creó el movimiento del documento " + oOrderModel.Id + " " + producto.ProductSku, "0");
                            }
                        }
                        #endregion

                        #endregion pasar datos del documento a la estructura registrada

                        // Any failed product or movement deletes the document, so no partial
                        // document is left behind.
                        if (oDocumentos.Error != "0")
                        {
                            SDK_Comercial.fBorraDocumento();
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "Documento Eliminado", "0");
                        }
                        else
                        { // se inicia el proceso del timbrado del documento esto solo funciona
                            // si ya se realizo un alta del documento
                            // si no existe no se puede timbrar
                            Genericos.fImprimeBitacora(nombreArchivoBitacora, "Se creó el documento  " + oOrderModel.Id + " " + oDocumentos.Serie + oDocumentos.Folio, "0");
                            // Only registered-customer documents are stamped, and only when
                            // Timbrar is "1"; otherwise the store is updated straight away.
                            if (vuelta == 0 && oParametros.Timbrar == "1")
                            {
                                // fTimbra reports its result through oDocumentos.Error, which is
                                // checked next.
                                oSDK_Comercial.fTimbra(oDocumentos, oParametros);
                                if (oDocumentos.Error != "0")
                                {
                                    if (oDocumentos.Error == "99999")
                                    {
                                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al timbrar el documento  " + oOrderModel.Id + " " + oDocumentos.Serie + oDocumentos.Folio, "0");
                                    }
                                    else
                                    {
                                        Genericos.fImprimeBitacora(nombreArchivoBitacora, "Error al timbrar el documento  " + oOrderModel.Id + " " + oDocumentos.Serie + oDocumentos.Folio, oDocumentos.Error);
                                    }
                                    // A document that fails stamping is deleted and the store is
                                    // not updated for it.
                                    SDK_Comercial.fBorraDocumento();
                                }
                                else
                                {
                                    // Only a stamped document is reported to the store in this
                                    // branch.
                                    Genericos.fImprimeBitacora(nombreArchivoBitacora, "Documento Timbrado  " + oOrderModel.Id + " " + oDocumentos.Serie + oDocumentos.Folio, "0");
                                    // se guarda la CBB y el XML del documento y se guarda la información del documento para actualizar en la tienda web
                                    oDocumentos = Genericos.ActualizaEcommerce(oParametros, oDocumentos
                                                                                , oConfiguraWeb, vuelta
                                                                                , nombreArchivoBitacora);
                                }

                                // Runs after both stamping outcomes of this branch.
                                SDK_Comercial.fDesbloqueaDocumento();
                            }
                            else
                            {
                                // solo actualiza la tienda donde se le informa el ConectorOkComercial
                                oDocumentos = Genericos.ActualizaEcommerce(oParametros, oDocumentos
                                                                                , oConfiguraWeb, vuelta
                                                                                , nombreArchivoBitacora);

                            }

                        }
                    }
                    #endregion alta del documento
                    #endregion buscar o alta del documento
                }
                // Moves from registered customers to walk-in orders; after pass 1 the loop ends
                // and the company is closed.
                vuelta++;
            }
            #endregion ciclo de documentos por lectura WEB

            // ** se cierra la base de datos despues de la
            // ** lectura de todos los documentos
            SDK_Comercial.fCierraEmpresa();
        } // fin de la función leeDocumento
    }
}
