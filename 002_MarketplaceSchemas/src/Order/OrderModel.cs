using System;
using System.Collections.Generic;

namespace MarketplaceSchemas.Order
{
    /// <summary>
    /// Estructura de datos asociados a una transaccion de venta
    /// </summary>
    public class OrderModel
    {
        /// <summary>
        /// Nested objects and the product list start non-null, so callers can fill them without
        /// null checks; an order with no products holds an empty list.
        /// </summary>
        public OrderModel()
        {
            CustomerInfo = new CustomerModelInfo();
            OrderInfo = new OrderModelInfo();
            OrderProducts = new List<OrderModelProduct>();
        }

        /// <summary>
        /// Id de orden
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Informacion del cliente
        /// </summary>
        public CustomerModelInfo CustomerInfo { get; set; }
        /// <summary>
        /// Información de orden
        /// </summary>
        public OrderModelInfo OrderInfo { get; set; }
        /// <summary>
        /// Productos
        /// </summary>
        public List<OrderModelProduct> OrderProducts { get; set; }

    }

    /// <summary>
    /// Tax and payment details of an order. Total, Subtotal and Tax are doubles, so sums may carry
    /// small rounding differences. With CurrencyRate 1, AmountInCurrencyOfOrigin equals Total, e.g.
    /// 116.0 stays 116.0.
    /// </summary>
    public class OrderModelInfo
    {
        /// <summary>
        /// Régimen fiscal.
        /// </summary>
        public string FiscalRegime { get; set; }
        /// <summary>
        /// Uso del comprobante.
        /// </summary>
        public string CfdiUse { get; set; }
        /// <summary>
        /// Referencia asignada por el comercio
        /// </summary>
        public string OrderReference { get; set; }
        /// <summary>
        /// Fecha de creación de la orden
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// Total en moneda de operación del comercio.
        /// </summary>
        public double Total { get; set; }
        /// <summary>
        /// Subtotal en moneda de operación del comercio.
        /// </summary>
        public double Subtotal { get; set; }
        /// <summary>
        /// Monto de impuesto de la operación.
        /// </summary>
        public double Tax { get; set; }
        /// <summary>
        /// Monto de descuento aplicado. no aplica en esta versión.
        /// </summary>
        public double Discount { get; set; }
        /// <summary>
        /// Porcentaje de descuento aplicago en orden. no aplica en esta versión.
        /// </summary>
        public double DiscountPercent { get; set; }
        /// <summary>
        /// Id de método de pago.
        /// </summary>
        public string PaymentMethodId { get; set; }
        /// <summary>
        /// Código de moneda a partir de convención ISO 4217
        /// </summary>
        public string CurrencyCode { get; set; }
        /// <summary>
        /// Tasa de cambio asignada de la moneda de pedido. En esta versión la tasa es 1
        /// </summary>
        public double CurrencyRate { get; set; }
        /// <summary>
        /// Total en moneda de pedido del cliente.
        /// </summary>
        public double AmountInCurrencyOfOrigin { get; set; }

    }

    /// <summary>
    /// Datos del cliente de la orden: fiscales, domicilio fiscal y de envío.
    /// </summary>
    public class CustomerModelInfo
    {
        public string ClientCode { get; set; }
        public string Fullname { get; set; }
        public string Rfc { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public int CountryId { get; set; }
        public string Country { get; set; }
        public string State { get; set; }
        public string Municipality { get; set; }
        public string City { get; set; }
        public string Colony { get; set; }
        public string Street { get; set; }
        public string ExternalNumber { get; set; }
        public string InteriorNumber { get; set; }
        public string PostalCode { get; set; }
        public string ShippingStreet { get; set; }
        public string ShippingPostalCode { get; set; }
    }

    /// <summary>
    /// Renglón de la orden: producto, cantidad, precios sin y con impuesto, y descuento.
    /// </summary>
    public class OrderModelProduct
    {
        public string ProductSku { get; set; }
        public string ProductName { get; set; }
        public double Quantity { get; set; }
        public double UnitPrice { get; set; }
        public double UnitPriceIncTax { get; set; }
        public double Discount { get; set; }
    }
}
