namespace MarketplaceSchemas.CFDI
{
    /// <summary>
    /// Estructura de solicitud para cancelar documento electrónico
    /// </summary>
    public class OrderCFDICancelRequest
    {
        /// <summary>
        /// Folio fiscal generado en el comprobante
        /// </summary>
        public string UUID { get; set; }
        /// <summary>
        /// Registro federal del contribuyente emisor
        /// </summary>
        public string RFCEmisor { get; set; }
        /// <summary>
        /// Registro federal del contribuyente Receptor
        /// </summary>
        public string RFCReceptor { get; set; }

    }
}
