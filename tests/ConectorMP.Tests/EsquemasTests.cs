using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ConectorMP.Helpers;
using MarketplaceSchemas.CFDI;
using MarketplaceSchemas.Order;
using MarketplaceSchemas.Product;
using Xunit;

namespace ConectorMP.Tests
{
    public class EsquemasTests
    {
        static List<string> Errores(object modelo)
        {
            var resultados = new List<ValidationResult>();
            Validator.TryValidateObject(modelo, new ValidationContext(modelo), resultados, true);
            return resultados.Select(r => r.ErrorMessage).ToList();
        }

        [Fact]
        public void OrderCFDIRequest_ExigeRfcsUuidYOrdenMayorACero()
        {
            var solicitud = new OrderCFDIRequest();
            Assert.Equal(new[] { "Debe proporcionar el RFC del emisor", "Debe proporcionar el RFC del receptor",
                "El valor debe ser mayor a cero", "Debe proporcionar el UUID generado para el documento" }, Errores(solicitud));

            solicitud = new OrderCFDIRequest { RFCEmisor = "EDE010101AB1", RFCReceptor = "XAXX010101000", OrderId = 7, UUID = Guid.Empty.ToString() };
            Assert.Empty(Errores(solicitud));
        }

        [Fact]
        public void OrderUpdateRequest_RechazaSoloLaListaNula()
        {
            Assert.Equal(new[] { "Listado de Id´s requerido" }, Errores(new OrderUpdateRequest()));
            Assert.Empty(Errores(new OrderUpdateRequest { OrderIdList = new string[0] }));
        }

        [Fact]
        public void NewProductModel_ExigeNombreYSku()
        {
            Assert.Equal(new[] { "Debe proporcionar un nombre de producto", "Debe proporcionar un SKU(Código) al producto" },
                Errores(new NewProductModel()));
        }

        [Theory]
        [InlineData("http://127.0.0.1:8085/<SubDominio>//api///", true, "http://127.0.0.1:8085/<SubDominio>/api/")]
        [InlineData("http://127.0.0.1:8085/<SubDominio>/api//orders?page=2", false, "/api/orders")]
        public void GetUrl_ColapsaDiagonalesDespuesDelSubdominio(string url, bool funcion, string esperado)
        {
            Assert.Equal(esperado, url.GetUrl(funcion));
        }

        [Fact]
        public void GetUrl_SinMarcadorFalla()
        {
            Assert.Throws<IndexOutOfRangeException>(() => "http://127.0.0.1:8085/api/".GetUrl());
        }
    }
}
