/*
 * Connection, login, document and catalog settings held together as a single object.
 */
namespace ConectorMP.Modelos
{
    public class Parametros
    {
        public string UsuarioComercial { get; set; }
        public string PasswordComercial { get; set; }
        public string NombreEmpresa { get; set; }
        public string DirectorioEmpresa { get; set; }
        public string BDD { get; set; }
        public string Certificado { get; set; }
        public string UsuarioSQL { get; set; }
        public string PasswordSQL { get; set; }
        public string ServidorSQL { get; set; }
        public string InstanciaSQL { get; set; }
        /// <summary>
        /// Held as text, so callers must parse it before using it as a number.
        /// </summary>
        public string CantidadIntervaloTiempo { get; set; }
        public string URL { get; set; }
        /// <summary>
        /// Kept apart from URL; GetUrl works on a literal "&lt;SubDominio&gt;" marker inside the
        /// URL text.
        /// </summary>
        public string SubDominio { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string Factura { get; set; }
        public string Nota { get; set; }
        /// <summary>
        /// Kept as text rather than a Boolean, so callers decide which values mean enabled.
        /// </summary>
        public string Timbrar { get; set; }
        public string MonedaExtranjera { get; set; }
        public string ListaPrecioMxn { get; set; }
        public string Almacen { get; set; }
        public string Mostrador { get; set; }
        public string ClaveSat { get; set; }
        public string Bearer { get; set; }
        public string Categoria { get; set; }

    }
}
