using System;

namespace ConectorMP.Modelos.Producto

{
    /// <summary>
    /// Unit of weight measure as read from the catalog.
    /// </summary>
    public class UnidadesMedidaPesoDTO
    {
        /// <summary>Identificador de la unidad de medida</summary>
        public Int32 Id { get; set; }
        /// <summary>Nombre</summary>
        public String Nombre { get; set; }
        /// <summary>Abreviatura del nombre</summary>
        public String Abreviatura { get; set; }
        /// <summary>Concatenación de los campos Nombre y Abreviatura para mostrar en los catálogos</summary>
        public String Despliegue { get; set; }
        /// <summary>Clave interna en el catálogo oficial de la unidad de medida</summary>
        public String ClaveInt { get; set; }

        /// <summary>
        /// Code of the unit in the SAT catalog, kept apart from the internal code ClaveInt.
        /// </summary>
        public String ClaveSat { get; set; }

    }
}
