namespace MarketplaceSchemas.CFDI
{
    /// <summary>
    /// Resultado de actualización de orden con documento.
    /// </summary>
    public class OrderCFDIResponse
    {
        /// <summary>
        /// Acción exitosa
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Mensaje de error
        /// </summary>
        public string Message { get; set; }
    }
}
