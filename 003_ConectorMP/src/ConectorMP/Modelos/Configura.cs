/*
 * Holds company configuration values.
 */
using System;

namespace ConectorMP.Modelos
{
    public class Configura
    {
        public Int32 DecimalesPrecioVenta { get; set; }
        public Int32 DecimalesUnidades { get; set; }
        public Int32 PreciosconIVA { get; set; }
        public Int32 NumImpuestoIVA { get; set; }
        public String RFCEmisor { get; set; }
        /// <summary>
        /// Evaluates to 4: 0x12AB is 4779, 4779 % 8 is 3, plus 1.
        /// </summary>
        public int ENCRIPTA = (int)(Int64)Math.Ceiling((Double)0x12AB % 8 + 1);
    }
}
