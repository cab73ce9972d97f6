using System;

namespace ConectorMP.Modelos.Empresa
{
    /// <summary>
    /// One price list of a currency; PosicionListaPrecio is expected to stay within 1 to 10.
    /// </summary>
    public class ListadoPrecios
    {
        /// <summary>Identificador de la moneda</summary>
        public Int32 IdMoneda { get; set; }
        /// <summary>Nombre de la moneda</summary>
        public String NombreMoneda { get; set; }
        /// <summary>Posición (1-10) de la lista de precios</summary>
        public Int32 PosicionListaPrecio { get; set; }
        /// <summary>Nombre de la lista de precios</summary>
        public String NombreListaPrecio { get; set; }
    }
}
