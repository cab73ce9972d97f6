namespace ConectorMP.Enums
{
    public enum ComercialMonedas
    {
        /// <summary>
        /// Explicit numbers fix the accounting system's currency codes; don't renumber.
        /// </summary>
        MXN = 1,
        USD = 2,
        EUR = 3
    }
}
