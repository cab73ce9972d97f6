using System;

namespace ConectorMP.Modelos.Empresa
{
    /// <summary>
    /// Company login parameters; the name len is used as it stands.
    /// </summary>
    public class ParametrosEmpresa
    {
        public Int32 len { get; set; }
        /// <summary>
        /// Nombre del campo activo para el inicio de sesión.
        /// </summary>
        public String Campo { get; set; }

    }
}
