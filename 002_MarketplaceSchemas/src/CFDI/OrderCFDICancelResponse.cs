namespace MarketplaceSchemas.CFDI
{
    /// <summary>
    /// Outcome of a cancel request; Message is filled when CancelSuccess is false.
    /// </summary>
    public class OrderCFDICancelResponse
    {
        /// <summary>
        /// cancelación exitosa.
        /// </summary>
        public bool CancelSuccess { get; set; }
        /// <summary>
        /// Mensaje en caso de error.
        /// </summary>
        public string Message { get; set; }
    }
}
