using System;

namespace MarketplaceSchemas.Login
{
    /// <summary>
    /// Code is private, so serializers that only read public properties leave it out of the
    /// payload.
    /// </summary>
    public class LoginResponse
    {
        /// <summary>
        /// token generado para autenticar una sesión y acceder al API 
        /// </summary>
        public string TokenBearer { get; set; }
        /// <summary>
        /// Caducidad del token
        /// </summary>
        public DateTime ExpiresOn { get; set; }
        /// <summary>
        /// Estatus de acceso
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Código de estado de acceso
        /// </summary>
        private int Code { get; set; }
        /// <summary>
        /// Descripción de estado de acceso.
        /// </summary>
        public string Description { get; set; }
    }
}
