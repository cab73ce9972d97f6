namespace ConectorMP.Enums
{
    /// <summary>
    /// Starts at 1, so an unset value 0 matches no document type.
    /// </summary>
    public enum TipoDocumento
    {
        /// <summary>
        /// Orden normal.
        /// </summary>
        Order = 1,

        /// <summary>
        /// Orden CFDI.
        /// </summary>
        OrderCFDI = 2
    }
}
