namespace ConectorMP.Enums
{
    public enum ImpuestoConfigurado
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no configured tax.
        /// </summary>
        Numero1 = 1,
        Numero2 = 2,
        Numero3 = 3
    }
}
