using System;
using System.ComponentModel.DataAnnotations;

namespace MarketplaceSchemas.CFDI
{
    /// <summary>
    /// Attaches an issued invoice to an order. The Range check also rejects the default 0, which
    /// Required alone would accept for an int. XML travels as Base64 text, while PDF is a byte
    /// array.
    /// </summary>
    public class OrderCFDIRequest
    {
        /// <summary>
        /// RFC del emisor.
        /// </summary>
        [Required(ErrorMessage = "Debe proporcionar el RFC del emisor")]
        public string RFCEmisor { get; set; }
        /// <summary>
        /// RFC del receptor.
        /// </summary>
        [Required(ErrorMessage = "Debe proporcionar el RFC del receptor")]
        public string RFCReceptor { get; set; }
        /// <summary>
        /// Id de orden en comercio.
        /// </summary>
        [Required(ErrorMessage = "Debe proporcionar el ID de la orden procesada")]
        [Range(1, 999000000, ErrorMessage = "El valor debe ser mayor a cero")]
        public int OrderId { get; set; }
        /// <summary>
        /// Serie y folio asociado a la orden timbrada.
        /// </summary>
        public string Invoice { get; set; }
        /// <summary>
        /// UUID de Timbrado Fiscal estandar de la factura.
        /// </summary>
        [Required(ErrorMessage = "Debe proporcionar el UUID generado para el documento")]
        public string UUID { get; set; }
        /// <summary>
        /// Serie de Timbrado.
        /// </summary>
        public string Serie { get; set; }
        /// <summary>
        /// Publicado en marketplace.
        /// </summary>
        public bool Publish { get; set; }
        /// <summary>
        /// Fecha fin de publicación para no exhibir. Si es null, el preocimiento no llevará fecha de caducidad.
        /// </summary>
        public DateTime? DateEndPublish { get; set; }
        /// <summary>
        /// Código XML en formato Base64.
        /// </summary>
        public string XML { get; set; }
        /// <summary>
        /// Código PDF en formato Byte
        /// </summary>
        public byte[] PDF { get; set; }
    }
}
