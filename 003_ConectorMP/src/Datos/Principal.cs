/*
 * Takes marketplace orders and turns them into documents in the desktop accounting system, working
 * through its SDK and direct SQL reads of the company database. InicializaSDK must run first to
 * set the working directory and sign in. fLeeDocumentos then opens the company and makes two
 * passes: invoices on pass 0 and credit notes on pass 1. For each order it resolves the customer,
 * checks whether a matching document already exists, and either re-syncs that document to the
 * ecommerce side or builds a new one. Building means a header, one movement per product and
 * optional stamping. Each order gets its own log file, and the company is closed at the end.
 */
using MarketplaceSchemas.Order;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

namespace Datos
{
    /// <summary>
    /// Holds the SDK bootstrap and the order import loop; the SDK keeps a current record (client,
    /// product, document), so the order of search and read calls below matters.
    /// </summary>
    public class Principal
    {

        /// <summary>
        /// Returns an empty string on success, the SDK's error text if product selection fails, or
        /// the exception text if anything throws.
        /// </summary>
        public static string InicializaSDK(Modelos.Parametros oParametros)
        {
            int liRetorno;
            string Mensaje = "";
            string Ruta;
            // Buffer of 1024 characters, matching the length passed to fError so the SDK has room
            // to write the message.
            StringBuilder lError = new StringBuilder(1024);
            Ruta = "SOFTWARE\\\\Computación en Acción, SA CV\\\\CONTPAQ I COMERCIAL";

            try
            {

                // The working directory is set to the install directory read from the registry
                // value DirectorioBase; if the key or value is missing, the resulting exception
                // ends up in the returned message.
                Directory.SetCurrentDirectory(Registry.LocalMachine.OpenSubKey(Ruta).GetValue("DirectorioBase").ToString());

                // The return value of the sign-in is not checked; only fSetNombrePAQ decides
                // success here.
                SDK_Comercial.fInicioSesionSDK(oParametros.UsuarioComercial, oParametros.PasswordComercial);

                liRetorno = SDK_Comercial.fSetNombrePAQ("CONTPAQ I COMERCIAL");
                if (liRetorno != 0)
                {
                    SDK_Comercial.fError(Convert.ToInt32(liRetorno), lError, 1024);
                    Mensaje = lError.ToString();
                }

            }
            catch (Exception e)
            {
                // The full exception text is returned after a fixed path segment is replaced with
                // "Ruta".
                Mensaje = Convert.ToString(e).Replace("Ana Ejemplo\\Zoho Docs", "Ruta");
            }

            return Mensaje;
        }

        /// <summary>
        /// Builds SQL literals by doubling single quotes and turning null into an empty string,
        /// e.g. O'Brien becomes O''Brien, so the value stays inside its quotes in the concatenated
        /// queries below.
        /// </summary>
        private static string EscapaSql(string valor)
        {
            return valor == null ? "" : valor.Replace("'", "''");
        }

        //***************** SDK COMERCIAL *********************

        //Lectura ecommerce - enviados a factura
        public void fLeeDocumentos(Modelos.Parametros oParametros,string bitacoraProceso)
        {

            // Reused SDK read buffer for every fLeeDato* call in the method; each call overwrites
            // it before its content is read.
            StringBuilder lDato = new StringBuilder(1024);
            string id ="";

            int liRetorno;
            int liTimbra;
            string fechaHora;
            string rutaLog;
            Modelos.Configura oConf = new Modelos.Configura();
            Modelos.Documentos oDoc = new Modelos.Documentos();
            Basicos_SDK_Comercial SDK = new Basicos_SDK_Comercial();


            // Inicia SESION con el SDK
            SDK_Comercial.fInicioSesionSDKCONTPAQi(oParametros.UsuarioComercial, oParametros.PasswordComercial);


            // Opens the company folder from the parameters; if it fails, the error is logged to
            // the process log, shown to the user and the whole run stops, with no company left to
            // close.
            liRetorno = SDK_Comercial.fAbreEmpresa(oParametros.DirectorioEmpresa);
            if (liRetorno != 0)
            {
                StringBuilder Mensaje = new StringBuilder(1024);
                SDK_Comercial.fError(liRetorno, Mensaje, 1024);
                Genericos.fImprimeBitacora(bitacoraProceso, "Error al abrir la empresa: " + Mensaje, "0");

                MessageBox.Show("Error al abrir la empresa: " + Mensaje);
                return;
            }

            // The license call's result is stored but not checked.
            liRetorno = SDK_Comercial.fInicializaLicenseInfo(0);

            // Loads company configuration into oConf by ref; "#" is the failure marker, and
            // because the company is already open it is closed before returning.
            if (Genericos.Lee_ParametrosComercial(oParametros, ref oConf) == "#")
            {
                SDK_Comercial.fCierraEmpresa();
                Genericos.fImprimeBitacora(bitacoraProceso, "Error al consultar los parámetros de la Empresa.  Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json", "0");
                MessageBox.Show("Error al abrir los parámetros de la Empresa, revise la bitácora ");
                return;
            }


            //CONSULTA DOCUMENTOS WEB
            /*La primera vuelta es Factura, la segunda Nota de Credito*/
            for(int vueltaTimbra = 0; vueltaTimbra <= 1 ;  vueltaTimbra++)  
            {                    
                // The pass number is passed through, so the web read returns the orders for that
                // pass: invoices on 0, credit notes on 1.
                MarketplaceSchemas.Order.OrderModel[] ordenes = Genericos.Lectura_WEB(oParametros, oConf, bitacoraProceso,vueltaTimbra);

                foreach (MarketplaceSchemas.Order.OrderModel orden in ordenes)
                {
                    if (oDoc != null)
                    {
                        oDoc = null;
                    }

                    // A fresh Documentos per order, so Error, IdDocumento, Folio and Serie from
                    // the previous order never carry over.
                    oDoc = new Modelos.Documentos();

                    //CREA RUTA DE BITÁCORA DE LOG

                    fechaHora = System.DateTime.Now.ToString("dd_MM_yyyy_HHmmss");

                    // Creates an empty log file whose name combines the order id with a timestamp
                    // in the format dd_MM_yyyy_HHmmss; rutaLog rebuilds the same name from the
                    // same fechaHora so later log writes go to that file.
                    new StreamWriter($"{Application.StartupPath}\\Bitacora\\Bitacora {orden.Id.ToString()}_{ fechaHora}.txt").Close();
                    rutaLog = $"{Application.StartupPath}\\Bitacora\\Bitacora {orden.Id}_{ fechaHora}.txt";



                    if (vueltaTimbra == 0)
                    {
                        // On the invoice pass every order is billed to the counter customer code
                        // from the parameters, so no customer lookup or creation happens.
                        oDoc.CodigoCliente = oParametros.Mostrador;
                    }
                    else
                    {
                        // Busca si cliente en Comercial, buscar por RFC si no cumple alta en mostrador
                        oDoc.CodigoCliente = Genericos.Lectura_SQL(oParametros, "select TOP 1 CCODIGOCLIENTE from admClientes where CRFC = '" + EscapaSql(orden.CustomerInfo.Rfc) + "' and cestatus = 1  ORDER BY CRFC, CFECHAALTA DESC", "CCODIGOCLIENTE");

                        // Lectura_SQL is treated as returning "#" on a query failure and "" when
                        // no row matched; a failure skips this order only.
                        if (oDoc.CodigoCliente == "#")
                        {
                            Genericos.fImprimeBitacora(rutaLog, "Error al buscar el cliente. Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json " + orden.CustomerInfo.Rfc, "0");
                            continue;
                        }

                        // A second lookup, this time by the marketplace client code; a nonzero
                        // result is treated as not found.
                        liRetorno = SDK_Comercial.fBuscaCteProv(orden.CustomerInfo.ClientCode);

                        // A new customer is created only when the RFC query found nothing and the
                        // client code is also not found; every other combination updates an
                        // existing customer.
                        if ((oDoc.CodigoCliente == "") && (liRetorno != 0))
                        {
                            //No se encuentra ningún cliente dado de alta, por tanto se agrega

                            oDoc.CodigoCliente = orden.CustomerInfo.ClientCode;

                            oDoc.Error = SDK.fAgregaClienteProv(orden).ToString();

                            // Any nonzero code skips the order; for 99999 the log gets "0" as its
                            // code, otherwise the SDK code itself.
                            if (oDoc.Error != "0")
                            {
                                if (oDoc.Error == "99999")
                                {
                                    //Error Genérico
                                    Genericos.fImprimeBitacora(rutaLog, "Error al crear el cliente " + orden.CustomerInfo.Rfc, "0");
                                    continue;
                                }
                                else
                                {
                                    Genericos.fImprimeBitacora(rutaLog, "Error al crear el cliente " + orden.CustomerInfo.Rfc, oDoc.Error);
                                    continue;
                                }
                            }
                            else
                            {
                                Genericos.fImprimeBitacora(rutaLog, "Se creo el cliente " + oDoc.CodigoCliente + " - " + orden.CustomerInfo.Fullname + " RFC " + orden.CustomerInfo.Rfc, "0");
                            }
                        }
                        else
                        {
                            //Se supone que no existió el cliente y la búsqueda se hace con el código que del MarketPlace,
                            // pero el Marketplace puede mandarlo diferente en la consulta del RFC y crear otro cliente
                            if (oDoc.CodigoCliente == "")
                            {
                                // The RFC lookup found nothing but the client code exists, so that
                                // code is used.
                                oDoc.CodigoCliente = orden.CustomerInfo.ClientCode;
                            }

                            // Positions the SDK on the chosen customer again before the
                            // modification, since the lookup at 139 may have been made with a
                            // different code.
                            liRetorno = SDK_Comercial.fBuscaCteProv(oDoc.CodigoCliente);
                            Genericos.fImprimeBitacora(rutaLog, "El cliente ya está dado de alta, se actualizará el RFC y Razón social " + oDoc.CodigoCliente, "0");

                            // Modificar datos Cliente
                            oDoc.Error = SDK.fModificaClienteProv(orden).ToString();

                            // A failed update is only logged and the order continues with the data
                            // already stored in the accounting system.
                            if (oDoc.Error != "0")
                            {
                                if (oDoc.Error == "99999")
                                {
                                    Genericos.fImprimeBitacora(rutaLog, "Error al actualizar los datos del cliente, se utilizarán los del sistema Comercial " + oDoc.CodigoCliente, "0");
                                }
                                else
                                {
                                    Genericos.fImprimeBitacora(rutaLog, "Error al actualizar los datos del cliente, se utilizarán los del sistema Comercial " + oDoc.CodigoCliente, oDoc.Error);
                                }
                            }
                            else
                            {
                                Genericos.fImprimeBitacora(rutaLog, "Se actualizó el cliente " + oDoc.CodigoCliente + " - " + orden.CustomerInfo.Fullname + " RFC " + orden.CustomerInfo.Rfc, "0");
                            }
                        }
                    }

                    // Busca codigo cliente para continuar el proceso
                    liRetorno = SDK_Comercial.fBuscaCteProv(oDoc.CodigoCliente);


                    if (liRetorno == 0)
                    {
                        liRetorno = SDK_Comercial.fLeeDatoCteProv("cIdClienteProveedor", lDato, 1024);
                        oDoc.IdCliente = Convert.ToInt32(lDato.ToString());
                    }
                    else
                    {
                        // Without a customer the order is skipped and nothing is created.
                        Genericos.fImprimeBitacora(rutaLog, "No existe el cliente " + oDoc.CodigoCliente, liRetorno.ToString());
                        continue;
                    }

                    // Only credit notes update the customer's fiscal address; invoices go to the
                    // counter customer, so there is none to change.
                    if (vueltaTimbra == 1)
                    {
                        liRetorno = SDK.fInsertaDatoDireccion(oDoc, orden);
                        if(liRetorno != 0)
                        {
                            Genericos.fImprimeBitacora(rutaLog, "No se pudo actualizar el domicilio fiscal " + oDoc.CodigoCliente, "0");
                        }
                        else
                        {
                            Genericos.fImprimeBitacora(rutaLog, "Se actualizó el domicilio fiscal del cliente  " + oDoc.CodigoCliente, "0");
                        }
                    }


                    //Busca si existe el documento en la src ecommerce

                    id = Genericos.Lectura_SQL(oParametros, "select TOP 1 cIdDocumento from admDocumentos D left join admConceptos C on C.cIdConceptoDocumento = D.cIdConceptoDocumento where cReferencia = '"
                        + EscapaSql(orden.Id.ToString()) + "' and cafectado = 1 and C.cCodigoConcepto = '" + EscapaSql((vueltaTimbra != 0) ? oParametros.Nota : oParametros.Factura) + "'", "CIDDOCUMENTO");
                    

                    // On a query error the order is only logged; neither the sync branch nor the
                    // creation branch runs.
                    if (id == "#")
                    {
                        //Error al hacer la consulta
                        Genericos.fImprimeBitacora(rutaLog, "Error al buscar el documento.  Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json ", "0");

                    }
                    else if (id != "")
                    {


                        oDoc.IdDocumento = Convert.ToInt32(id);
                        oDoc.ID = orden.Id.ToString();
                        // Selects the found document so the following fLeeDatoDocumento calls read
                        // its folio and series.
                        liRetorno = SDK_Comercial.fBuscarIdDocumento(oDoc.IdDocumento);
                        //Busca los datos de la factura seleccionada
                        liRetorno = SDK_Comercial.fLeeDatoDocumento("cFolio", lDato, 1024);
                        // cFolio arrives as a decimal string; e.g. "125.0" is converted to the
                        // double 125, rounded and stored as "125".
                        oDoc.Folio = Math.Round(Convert.ToDouble(lDato.ToString()), 0).ToString();
                        liRetorno = SDK_Comercial.fLeeDatoDocumento("cSerieDocumento", lDato, 1024);
                        oDoc.Serie = lDato.ToString();

                        Genericos.fImprimeBitacora(rutaLog, "El Documento " + orden.Id.ToString() + " pertenece al folio: " + oDoc.Serie + oDoc.Folio, "0");

                        // id viene de la consulta 
                        if (vueltaTimbra == 0)
                        {
                            // cEstado is read from the digital-folio record for the document; without
                            // one the document is not stamped (0), and a failed read syncs nothing.
                            var estado = Genericos.Lectura_SQL(oParametros, "select TOP 1 cEstado from admFoliosDigitales where CIDDOCTO = " + oDoc.IdDocumento, "cEstado");
                            // A failed read sets liTimbra to -1, a value that matches none of the
                            // cases below.
                            if (estado == "#")
                            {
                                Genericos.fImprimeBitacora(rutaLog, "Error al buscar el documento.  Revise los datos UsuarioSQL, PasswordSQL, ServidorSQL, InstanciaSQL  en el archivo Parametros.json ", "0");
                                liTimbra = -1;
                            }
                            else
                                liTimbra = estado == "" ? 0 : Convert.ToInt32(estado);

                            //PARA ACTUALIZAR EL DOCUMENTO SOLO EN DRAMELIN Y NO VOLVER A TIMBRAR
                            if (liTimbra == 2)
                            {
                                //Sincronizar con el Dramelin

                                //Copia el archivo a la ruta de exportación para enviar la información a Dramelin

                                Genericos.fImprimeBitacora(rutaLog, "El documento ya existe y será sincronizado en el Dramelin", "0");

                                // The export always uses the invoice concept, which fits because
                                // this branch runs only on pass 0.
                                liRetorno = SDK_Comercial.fEntregEnDiscoXML(oParametros.Factura, oDoc.Serie, Convert.ToDouble(oDoc.Folio), 2, "");

                                oDoc = Genericos.ActualizaEcommerce(oParametros, oDoc, oConf, vueltaTimbra, rutaLog);

                            }
                            // For states 0 and 1, Timbrar is set to "0" only during the sync and
                            // then set back to its configured value.
                            if (liTimbra == 0 || liTimbra == 1)
                            {
                                var timbrar = oParametros.Timbrar;
                                oParametros.Timbrar = "0";
                                Genericos.fImprimeBitacora(rutaLog, "El documento ya existe y será sincronizado en el Dramelin", "0");

                                oDoc = Genericos.ActualizaEcommerce(oParametros, oDoc, oConf, vueltaTimbra, rutaLog);
                                oParametros.Timbrar = timbrar;
                            }
                        }
                        else
                        {
                            Genericos.fImprimeBitacora(rutaLog, "El documento ya existe y será sincronizado en el Dramelin", "0");

                            oDoc = Genericos.ActualizaEcommerce(oParametros, oDoc, oConf, vueltaTimbra, rutaLog );
                        }


                    }
                    else
                    {
                        //Ya verifica que no se encuentre dado de alta previamente
                        SDK.fAltaDocumento(ref oDoc, orden, oParametros, vueltaTimbra);

                        //Aqui indica que hay un error segun el msn que devolvió

                        //Problemas para crear el documento
                        if (oDoc.Error != "0")
                        {
                            // Nothing else happens for a failed header: no movements are added and
                            // no delete is attempted.
                            if (oDoc.Error == "99999")
                            {
                                Genericos.fImprimeBitacora(rutaLog, "Error al crear el documento  " + orden.Id.ToString(), "0");
                            }
                            else
                            {
                                Genericos.fImprimeBitacora(rutaLog, "Error al crear el documento  " + orden.Id.ToString(), oDoc.Error);
                            }
                        }
                        else
                        {
                            // Busca Folio y serie documento
                            liRetorno = SDK_Comercial.fBuscarIdDocumento(oDoc.IdDocumento);
                            liRetorno = SDK_Comercial.fLeeDatoDocumento("cFolio", lDato, 1024);
                            oDoc.Folio = Math.Round(Convert.ToDouble(lDato.ToString()), 1).ToString();
                            liRetorno = SDK_Comercial.fLeeDatoDocumento("cSerieDocumento", lDato, 1024);
                            oDoc.Serie = lDato.ToString();
                            Genericos.fImprimeBitacora(rutaLog, "Se creo el encabezado del documento " + orden.Id.ToString(), "0");

                            //BUCLE CREAR MOVIMIENTOS O PRODUCTOS

                            foreach (var producto in orden.OrderProducts)
                            {
                                // La alta de productos pude hacerse en movimientos
                                // Buscar si sku producto ya existe
                                liRetorno = SDK_Comercial.fBuscaProducto(producto.ProductSku);

                                // A nonzero result means the SKU is not in the catalog, so it is
                                // added before its movement is created.
                                if (liRetorno != 0)
                                {
                                    // Alta producto
                                    liRetorno = SDK.fAgregaProducto(producto, oParametros, oConf);

                                    if (liRetorno != 0)
                                    {
                                        if (liRetorno == 99999)
                                        {
                                            Genericos.fImprimeBitacora(rutaLog, "Error al crear el producto " + producto.ProductSku, "0");
                                        }
                                        else
                                        {
                                            Genericos.fImprimeBitacora(rutaLog, "Error al crear el producto " + producto.ProductSku, liRetorno.ToString());
                                        }

                                        // Storing the add-product code in Error makes the check
                                        // after the loop delete the partly built document.
                                        oDoc.Error = liRetorno.ToString();
                                        break;
                                    }

                                }

                                // Adds the movement to the document and reports through
                                // oDoc.Error, just as the header does.
                                SDK.fAltaMovimiento(ref oDoc, producto, "", oParametros, oConf);

                                if (oDoc.Error != "0")
                                {
                                    if (oDoc.Error == "99999")
                                    {
                                        Genericos.fImprimeBitacora(rutaLog, "Error al crear el movimiento del documento  " + orden.Id.ToString() + " " + producto.ProductSku, "0");
                                        // The first failed movement stops the loop, so a document
                                        // with missing lines is not kept.
                                        break;
                                    }
                                    else
                                    {
                                        Genericos.fImprimeBitacora(rutaLog, "Error al crear el movimiento del documento " + orden.Id.ToString() + " " + producto.ProductSku, oDoc.Error);
                                        break;
                                    }
                                }
                                else
                                {
                                    Genericos.fImprimeBitacora(rutaLog, "Se creo el movimiento del documento " + orden.Id.ToString() + " " + producto.ProductSku, "0");
                                }
                            }


                            // HASTA AQUI SI SE CREA EL DOCUMENTO SIN BORRARLO

                            if (oDoc.Error != "0")
                            {
                                //Borrar Factura
                                liRetorno = SDK_Comercial.fBorraDocumento();
                            }
                            else
                            {
                                Genericos.fImprimeBitacora(rutaLog, "Se creo el documento  " + orden.Id.ToString() + " " + oDoc.Serie + oDoc.Folio, "0");

                                // Timbra en la primera vuelta según variable de timbrado
                                if (vueltaTimbra == 0 && oParametros.Timbrar == "1")
                                {
                                    SDK.fTimbra(oDoc, oParametros);


                                    // A stamping failure deletes the document; the ecommerce
                                    // update runs only after a successful stamp.
                                    if (oDoc.Error != "0")
                                    {
                                        if (oDoc.Error == "99999")
                                        {
                                            Genericos.fImprimeBitacora(rutaLog, "Error al timbrar el documento  " + orden.Id.ToString() + " " + oDoc.Serie + oDoc.Folio, "0");
                                        }
                                        else
                                        {
                                            Genericos.fImprimeBitacora(rutaLog, "Error al timbrar el documento  " + orden.Id.ToString() + " " + oDoc.Serie + oDoc.Folio, oDoc.Error);
                                        }
                                        //elimina documento
                                        liRetorno = SDK_Comercial.fBorraDocumento();
                                    }
                                    else
                                    {
                                        Genericos.fImprimeBitacora(rutaLog, "Documento Timbrado  " + orden.Id.ToString() + " " + oDoc.Serie + oDoc.Folio, "0");

                                        // Actualizar Dramelin

                                        oDoc = Genericos.ActualizaEcommerce(oParametros, oDoc, oConf, vueltaTimbra, rutaLog);
                                    }

                                    // Unlock runs after stamping whatever the outcome.
                                    SDK_Comercial.fDesbloqueaDocumento();
                                }
                                else
                                {
                                    // Dramelin como comercial refería a la factura global sólo se hace actualización de campos en Dramelin

                                    oDoc = Genericos.ActualizaEcommerce(oParametros, oDoc, oConf, vueltaTimbra, rutaLog);
                                    
                                }
                            }

                        }



                    }

                }


                
            }



            // Closes the company after both passes; the early return at 86 happens before the
            // company is open, so it has nothing to close.
            SDK_Comercial.fCierraEmpresa();

        }
    }
}
