namespace ConectorMP.Enums
{
    public static class SKMonedaIso
    {
        /// <summary>
        /// ISOMONEDA is the currency id of a customer that takes documents in any currency; a
        /// customer with any other currency gets the order's foreign currency assigned.
        /// </summary>
        public static class Monedas
        {
            public const int ISOMONEDA = 0;
        }
    }
}
