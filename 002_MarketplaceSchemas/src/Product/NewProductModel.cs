using System.ComponentModel.DataAnnotations;

namespace MarketplaceSchemas.Product
{
    /// <summary>
    /// Modelo o estructura para hacer el registro de un nuevo producto de forma remota.
    /// </summary>
    public class NewProductModel
    {
        /// <summary>
        /// Nombre referencial del producto
        /// </summary>
        [Required(ErrorMessage = "Debe proporcionar un nombre de producto")]
        public string Name { get; set; }
        /// <summary>
        /// Descripción amplia del producto.
        /// </summary>
        public string FullDescription { get; set; }
        /// <summary>
        /// Descripción corta del producto
        /// </summary>
        public string ShortDescription { get; set; }
        /// <summary>
        /// Id de producto
        /// </summary>
        [Required(ErrorMessage = "Debe proporcionar un SKU(Código) al producto")]
        public string Sku { get; set; }
        /// <summary>
        /// Cantidad de stock
        /// </summary>
        public int StockQuantity { get; set; } = 0;
        /// <summary>
        /// Precio del producto
        /// </summary>
        [Required(ErrorMessage = "Debe proporcionar un precio al producto")]
        public double Price { get; set; }
        /// <summary>
        /// Indica si el producto es exento de impuesto
        /// </summary>
        public bool IsTaxExempt { get; set; } = false;
        /// <summary>
        /// Identificador de la categoria que le corresponde al producto
        /// </summary>
        public int Category { get; set; }
        /// <summary>
        /// Indica si el producto es visible y apto para la venta
        /// </summary>
        public bool Publish { get; set; }
        /// <summary>
        /// Indica si es posible crear cometarios del producto.
        /// </summary>
        public bool AllowComments { get; set; }
        /// <summary>
        /// Cantidad minima de productos permitida en una orden
        /// </summary>
        public int MinQuantityShoppingCart { get; set; }
        /// <summary>
        /// Cantidad máxima de productos permitidos por orden
        /// </summary>
        public int MaxQuantityShoppingCart { get; set; }
        /// <summary>
        /// El producto requiere envio físico o no
        /// </summary>
        [Required(ErrorMessage = "Debe indicar si el producto es para envio")]
        public bool IsShipping { get; set; }
        /// <summary>
        /// Dimensiones del paquete a enviar.
        /// </summary>
        public ProductDimensions ProductDimensions { get; set; }
        /// <summary>
        /// Codigo de clasificación del producto.
        /// </summary>
        public string KeyCode { get; set; }
        /// <summary>
        /// Unidad que aplica en la venta de producto.
        /// </summary>
        public string ProductCode { get; set; }
        /// <summary>
        /// Id de la regla de impuesto
        /// </summary>
        public int TaxCategoryId { get; set; } = 0;
    }
    
    /// <summary>
    /// Result of adding a product. ProductId is only meaningful when IsSuccess is true; Message
    /// carries the reason otherwise.
    /// </summary>
    public class ProductAdded
    {
        public int ProductId { get; set; }
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Dimensiones del paquete a enviar; nada del programa lee aún sus medidas.
    /// </summary>
    public class ProductDimensions
    {
    }
}
