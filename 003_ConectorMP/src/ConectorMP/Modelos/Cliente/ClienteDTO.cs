using System;

namespace ConectorMP.Modelos.Cliente

{
    /// <summary>
    /// Representa a un cliente registrado en el sistema
    /// </summary>
    public class ClienteDto
    {
        /// <summary>Identificador del cliente</summary>
        public Int32 Id { get; set; }
        /// <summary>Código del cliente</summary>
        public String Codigo { get; set; }
        /// <summary>Razón social del cliente</summary>
        public String RazonSocial { get; set; }
        /// <summary>RFC del cliente</summary>
        public String RFC { get; set; }
        /// <summary>Identificador de la moneda del cliente</summary>
        public Int32 IdMoneda { get; set; }
        /// <summary>Identificador de la moneda de sus documentos del cliente</summary>
        public Int32 IdMonedaDocumento { get; set; }
    }

}
