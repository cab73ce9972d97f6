namespace ConectorMP.Enums
{
    public enum IvaComercial
    {
        /// <summary>
        /// Each value equals the VAT percentage, e.g. Tasa16 is 16.
        /// </summary>
        Tasa0 = 0,
        Tasa8 = 8,
        Tasa16 = 16
    }
}
