using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ConectorMP.Datos;
using ConectorMP.Helpers;
using ConectorMP.Modelos;
using Xunit;

namespace ConectorMP.Tests
{
    /// <summary>Principal.fLeeDocumentos as the main window's Procesar runs it, on orders the test puts in the store.</summary>
    public class ProcesoTests : IDisposable
    {
        readonly Parametros parametros;
        readonly string tienda = Tienda.Guarda();

        public ProcesoTests()
        {
            Empresa.JuntoAlEjecutable();
            if (TokenCacheHelper.GetAccounts() == null)
                Sesion.Inicia();
            parametros = Empresa.Nueva("adPRUEBAPROC");
        }

        public void Dispose()
        {
            Tienda.Restaura(tienda);
            Empresa.Quita(parametros.DirectorioEmpresa);
        }

        Principal Procesa()
        {
            var principal = new Principal();
            principal.fLeeDocumentos(parametros, Path.Combine(Application.StartupPath, "Bitacora", "BitacoraProceso prueba.txt"));
            return principal;
        }

        static string Bitacora(int orden)
        {
            var archivo = new DirectoryInfo(Path.Combine(Application.StartupPath, "Bitacora")).GetFiles("Bitacora " + orden + "_*.txt")
                .OrderBy(f => f.LastWriteTimeUtc).LastOrDefault();
            return archivo == null ? "" : File.ReadAllText(archivo.FullName);
        }

        object Valor(string sql) => Empresa.Valor(parametros, sql);

        [Fact]
        public void ClienteRegistrado_CreaClienteDocumentoLineasTimbraYReportaElCfdi()
        {
            Tienda.Ordenes(Tienda.Orden(1001, "cfdi", "MXN", "CLI001", Tienda.Producto("P-001", 2, 100), Tienda.Producto("P-002", 1, 250, 25)));
            Procesa();

            Assert.Equal("Cliente CLI001|GOMA800101AB1|1", Valor("SELECT CRAZONSOCIAL || '|' || CRFC || '|' || CIDMONEDA FROM admClientes WHERE CCODIGOCLIENTE = 'CLI001'"));
            Assert.Equal("Calle Roble 5", Valor("SELECT CNOMBRECALLE FROM admDomicilios WHERE CTIPODIRECCION = 1"));
            Assert.Equal("F|1|4", Valor("SELECT D.CSERIEDOCUMENTO || '|' || CAST(D.CFOLIO AS INTEGER) || '|' || C.CCODIGOCONCEPTO FROM admDocumentos D JOIN admConceptos C ON C.CIDCONCEPTODOCUMENTO = D.CIDCONCEPTODOCUMENTO WHERE CREFERENCIA = '1001'"));
            // The company's prices are before tax (CPRECIOSCONIVA = 0), as the movements' prices.
            Assert.Equal("P-001 2 100 0 16|P-002 1 250 25 16", Valor("SELECT group_concat(P.CCODIGOPRODUCTO || ' ' || M.CUNIDADES || ' ' || M.CPRECIO || ' ' || M.CDESCUENTO1 || ' ' || M.CPORCENTAJEIMPUESTO1, '|') FROM admMovimientos M JOIN admProductos P ON P.CIDPRODUCTO = M.CIDPRODUCTO").ToString().Replace(".0", ""));
            var uuid = (string)Valor("SELECT CUUID FROM admFoliosDigitales WHERE CESTADO = 4");
            Assert.NotNull(uuid);

            var orden = Tienda.Leida(1001);
            Assert.False((bool)orden["pending"]);
            Assert.Equal(uuid, (string)orden["reported"]["UUID"]);
            Assert.Contains(uuid, (string)orden["reported"]["XML"]);
            Assert.Contains("fue sincronizado con la Orden 1001", Bitacora(1001));
        }

        [Fact]
        public void Mostrador_NotaDelClienteMostradorReportadaComoProcesada()
        {
            Tienda.Ordenes(Tienda.Orden(2001, "order", "MXN", "", Tienda.Producto("P-001", 3, 100)));
            Procesa();

            Assert.Equal("MOSTRADOR|3|N|1", Valor("SELECT CL.CCODIGOCLIENTE || '|' || C.CCODIGOCONCEPTO || '|' || D.CSERIEDOCUMENTO || '|' || F.CESTADO FROM admDocumentos D JOIN admConceptos C ON C.CIDCONCEPTODOCUMENTO = D.CIDCONCEPTODOCUMENTO JOIN admClientes CL ON CL.CIDCLIENTEPROVEEDOR = D.CIDCLIENTEPROVEEDOR JOIN admFoliosDigitales F ON F.CIDDOCTO = D.CIDDOCUMENTO WHERE CREFERENCIA = '2001'"));
            var orden = Tienda.Leida(2001);
            Assert.False((bool)orden["pending"]);
            Assert.Equal("2001", (string)orden["reported"]["OrderIdList"][0]);
        }

        [Fact]
        public void OrdenYaRegistrada_SeSincronizaSinSegundoDocumento()
        {
            var nueva = Tienda.Orden(1001, "cfdi", "MXN", "CLI001", Tienda.Producto("P-001", 1, 100));
            Tienda.Ordenes(nueva);
            Procesa();
            Tienda.Ordenes(nueva);
            Procesa();

            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM admDocumentos"));
            Assert.False((bool)Tienda.Leida(1001)["pending"]);
            Assert.Contains("El documento ya existe y será sincronizado", Bitacora(1001));

            // Without its digital-folio record the invoice is not stamped: it is synced as such.
            Empresa.Ejecuta(parametros.DirectorioEmpresa, "DELETE FROM admFoliosDigitales");
            Tienda.Ordenes(nueva);
            Procesa();
            Assert.Equal(1L, Valor("SELECT COUNT(*) FROM admDocumentos"));
            Assert.Equal("00000000-0000-0000-0000-000000000000", (string)Tienda.Leida(1001)["reported"]["UUID"]);
        }

        [Fact]
        public void ActualizaEcommerce_RespuestaSinJsonOSinActionSuccess_QuedaConError()
        {
            var bitacora = Path.Combine(Application.StartupPath, "Bitacora", "Bitacora respuesta prueba.txt");
            File.Delete(bitacora);
            var documento = new Documentos { ID = "1001", Serie = "F", Folio = "1" };
            var tienda = parametros.URL;
            parametros.Timbrar = "0";
            // A gateway that answers the update with an HTTP error and a body that is not JSON.
            var puerta = new System.Net.HttpListener();
            puerta.Prefixes.Add("http://127.0.0.1:8086/demo/api/");
            puerta.Start();
            puerta.BeginGetContext(r => { var ctx = puerta.EndGetContext(r); ctx.Response.StatusCode = 502; ctx.Response.Close(new byte[] { 66, 97, 100 }, false); }, null);
            try
            {
                parametros.URL = "http://127.0.0.1:8086/<SubDominio>/api/";
                Assert.Equal("99999", Genericos.ActualizaEcommerce(parametros, documento, new Configura(), 0, bitacora).Error);
            }
            finally { puerta.Close(); }

            // The store refuses a bearer it did not give, with a message and no actionSuccess.
            parametros.URL = tienda;
            parametros.Bearer = "caducado";
            Assert.Equal("99999", Genericos.ActualizaEcommerce(parametros, documento, new Configura(), 1, bitacora).Error);
            Assert.Contains("No fue posible sincronizar el Dramelin Token no válido", File.ReadAllText(bitacora));
        }

        [Fact]
        public void SinMonedaOProductoInvalido_LaOrdenQuedaPendienteSinDocumento()
        {
            Tienda.Ordenes(Tienda.Orden(1003, "cfdi", null, "CLI003", Tienda.Producto("P-001", 1, 100)),
                Tienda.Orden(1004, "cfdi", "MXN", "CLI004", Tienda.Producto("P-001", 1, 100), Tienda.Producto("", 1, 50)));
            Procesa();

            Assert.Contains("no cuenta con CurrencyCode", Bitacora(1003));
            Assert.Contains("no pudo ser generado", Bitacora(1004));
            Assert.Contains("Documento Eliminado", Bitacora(1004));
            Assert.Equal(0L, Valor("SELECT COUNT(*) FROM admDocumentos"));
            Assert.True((bool)Tienda.Leida(1003)["pending"]);
            Assert.True((bool)Tienda.Leida(1004)["pending"]);
        }

        [Fact]
        public void MonedaExtranjera_AsignaLaMonedaAlCliente_OSeOmiteSinConfigurarla()
        {
            Empresa.Ejecuta(parametros.DirectorioEmpresa, "INSERT INTO admClientes (CCODIGOCLIENTE, CRAZONSOCIAL, CRFC) VALUES ('CLI009', 'Cliente nueve', 'GOMA800101AB1'), ('CLI010', 'Cliente diez', 'GOMA800101AB1')");
            Tienda.Ordenes(Tienda.Orden(1009, "cfdi", "USD", "CLI009", Tienda.Producto("P-001", 1, 100)));
            Procesa();
            Assert.Equal(2L, Valor("SELECT CIDMONEDA FROM admClientes WHERE CCODIGOCLIENTE = 'CLI009'"));
            Assert.Equal(2L, Valor("SELECT CIDMONEDA FROM admDocumentos WHERE CREFERENCIA = '1009'"));

            parametros.MonedaExtranjera = "0";
            Tienda.Ordenes(Tienda.Orden(1010, "cfdi", "USD", "CLI010", Tienda.Producto("P-001", 1, 100)));
            Procesa();
            Assert.Contains(Defaults.errorConfigurationMoneda, Bitacora(1010));
            Assert.Equal(1L, Valor("SELECT CIDMONEDA FROM admClientes WHERE CCODIGOCLIENTE = 'CLI010'"));
            Assert.True((bool)Tienda.Leida(1010)["pending"]);
        }

        [Fact]
        public void SinSesion_CierraLaEmpresaYHabilitaProcesar()
        {
            Sesion.Cierra();
            Tienda.Ordenes(Tienda.Orden(2002, "order", "MXN", "", Tienda.Producto("P-001", 1, 100)));
            Principal principal = null;
            var mensajes = Sesion.CierraMensajes(() => principal = Procesa());

            Assert.True(principal.btnProcesarConectorEnabled);
            Assert.Single(mensajes);
            Assert.NotEqual(0, SDK_Comercial.fBuscaCteProv("MOSTRADOR"));
            Assert.True((bool)Tienda.Leida(2002)["pending"]);
        }
    }
}
