namespace ConectorMP.Enums
{
    /// <summary>
    /// 6 = Tasa16, 7 = Tasa8, 8 = Tasa0.
    /// </summary>
    public enum IvaDramelin
    {
        /// <summary>
        /// These numbers are codes rather than percentages; convert IvaComercial by member name,
        /// never by value.
        /// </summary>
        Tasa0 = 8,
        TasaSinSeleccion = 0,
        Tasa8 = 7,
        Tasa16 = 6
    }
}
