using System;

namespace ConectorMP.Modelos.Moneda

{
    /// <summary>
    /// Currency record; ClaveSat must be filled before a currency is used on an electronic invoice.
    /// </summary>
    public class MonedaDto
    {
        /// <summary>Identificador de la moneda</summary>
        public Int32 Id { get; set; }
        /// <summary>Nombre de la moneda</summary>
        public String Nombre { get; set; }
        /// <summary>
        /// Clave de la moneda en el catálogo del SAT. Requerido por la factura electrónica
        /// </summary>
        public string ClaveSat { get; set; }



    }
}
