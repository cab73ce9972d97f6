using System;
using System.Linq;
using ConectorMP.Datos;
using ConectorMP.Modelos;
using ConectorMP.Servicios;
using MarketplaceSchemas.Order;
using Newtonsoft.Json;
using Xunit;

namespace ConectorMP.Tests
{
    /// <summary>The program's SQL reads, through the SQL Server stand-in, on the company database.</summary>
    public class SqlTests : IDisposable
    {
        readonly Parametros parametros = Empresa.Nueva("adPRUEBASQL");

        public void Dispose() => Empresa.Quita(parametros.DirectorioEmpresa);

        [Fact]
        public void LeeParametrosComercial_LlenaConfigura_OFallaConGato()
        {
            Empresa.Ejecuta(parametros.DirectorioEmpresa, "UPDATE admParametros SET CNUMIMPUESTOIVA = 2, CPRECIOSCONIVA = 1, CDECIMALESPRECIOVENTA = 4, CDECIMALESUNIDADES = 3");
            var configura = new Configura();
            Assert.Equal("", Genericos.Lee_ParametrosComercial(parametros, ref configura));
            Assert.Equal(new[] { 2, 1, 4, 3 }, new[] { configura.NumImpuestoIVA, configura.PreciosconIVA, configura.DecimalesPrecioVenta, configura.DecimalesUnidades });
            Assert.Equal("EPR010101AB1", configura.RFCEmisor);

            parametros.PasswordSQL = "otra";
            Assert.Equal("#", Genericos.Lee_ParametrosComercial(parametros, ref configura));
        }

        [Fact]
        public void LecturaSql_UneLosValores_YVacioSinFilas()
        {
            Assert.Equal("1 ,2 ,3", Genericos.Lectura_SQL(parametros, "SELECT CIDMONEDA FROM [dbo].[admMonedas] WITH (NOLOCK) ORDER BY CIDMONEDA", "CIDMONEDA"));
            Assert.Equal("", Genericos.Lectura_SQL(parametros, "select TOP 1 CCODIGOCLIENTE from admClientes where CRFC = 'NADA'", "CCODIGOCLIENTE"));
            parametros.BDD = "adNOEXISTE";
            Assert.Equal("#", Genericos.Lectura_SQL(parametros, "SELECT 1 AS X", "X"));
        }

        [Fact]
        public void Catalogos_MonedasYUnidades()
        {
            var monedas = new MonedaServicio(parametros).GetMonedas();
            Assert.Equal(new[] { "1 Peso Mexicano MXN", "2 Dólar Americano USD", "3 Euro EUR" }, monedas.Select(m => m.Id + " " + m.Nombre + " " + m.ClaveSat));
            var unidades = new ProductoServicio(parametros).GetUnidadesMedidaPeso();
            Assert.Equal("2 Kilogramo kg Kilogramo (kg) KGM KGM", string.Join(" ", new object[] { unidades[1].Id, unidades[1].Nombre, unidades[1].Abreviatura, unidades[1].Despliegue, unidades[1].ClaveInt, unidades[1].ClaveSat }));
        }

        [Fact]
        public void ActualizaSql_VacioAlCorrer_YGatoSiFalla()
        {
            var anterior = JsonConvert.DeserializeObject<global::Modelos.Parametros>(JsonConvert.SerializeObject(parametros));
            Assert.Equal("", global::Datos.Genericos.Actualiza_SQL(anterior, "UPDATE admParametros SET CDECIMALESUNIDADES = 5"));
            Assert.Equal(5L, Empresa.Valor(parametros, "SELECT CDECIMALESUNIDADES FROM admParametros"));
            Assert.Equal("#", global::Datos.Genericos.Actualiza_SQL(anterior, "UPDATE admNoExiste SET CDECIMALESUNIDADES = 5"));
        }

        [Fact]
        public void ListaPrecios_MonedasDeLasListasDeLaEmpresa()
        {
            Empresa.Ejecuta(parametros.DirectorioEmpresa, "UPDATE admParametros SET CIDMONEDALISTA2 = 2, CIDMONEDALISTA3 = 3");
            Assert.Equal(0, SDK_Comercial.fAbreEmpresa(parametros.DirectorioEmpresa));
            try
            {
                var listas = new EmpresaServicio(parametros).ObtenerInformacionListaPrecios().ToList();
                Assert.Equal(10, listas.Count);
                Assert.Equal("1 Peso Mexicano Lista Precios 1|2 Dólar Americano Lista Precios 2|3 Euro Lista Precios 3",
                    string.Join("|", listas.Take(3).Select(l => l.IdMoneda + " " + l.NombreMoneda + " " + l.NombreListaPrecio)));
            }
            finally { SDK_Comercial.fCierraEmpresa(); }
        }

        [Fact]
        public void ObtenerClienteRFC_ClienteDadoDeAltaPorElSdk()
        {
            Assert.Equal(0, SDK_Comercial.fAbreEmpresa(parametros.DirectorioEmpresa));
            try
            {
                int id = 0;
                var alta = new SDK_Comercial.tClientesProv { cCodigoCliente = "C001", cRFC = "GOMA800101AB1", cRazonSocial = "Ana Gómez", cFechaAlta = "01/02/2024", cNombreMoneda = "Dólar Americano" };
                Assert.Equal(0, SDK_Comercial.fAltaCteProv(ref id, ref alta));

                var orden = new OrderModel();
                orden.CustomerInfo.Rfc = "GOMA800101AB1";
                var cliente = new ClienteServicio(parametros).ObtenerClienteRFC(parametros, orden);
                Assert.Equal(new object[] { id, "C001", "Ana Gómez", "GOMA800101AB1", 2, 2 },
                    new object[] { cliente.Id, cliente.Codigo, cliente.RazonSocial, cliente.RFC, cliente.IdMoneda, cliente.IdMonedaDocumento });

                orden.CustomerInfo.Rfc = "XEXX010101000";
                Assert.Null(new ClienteServicio(parametros).ObtenerClienteRFC(parametros, orden));
            }
            finally { SDK_Comercial.fCierraEmpresa(); }
        }
    }
}
