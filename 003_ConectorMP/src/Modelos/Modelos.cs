/*
 * Plain data holders passed between the connector's steps, each a private field behind a get/set
 * property. Documentos carries one order's document state: the SDK methods read CodigoCliente,
 * IdCliente, Serie and Folio, and they write back ID, IdDocumento and Error. Parametros holds
 * connection credentials and the codes used when posting, such as concepts, warehouse, SAT key and
 * certificate. Configura holds numeric settings for rounding, tax-inclusive pricing and the tax
 * slot.
 */
namespace Modelos
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to the assembly, unlike the two
    /// public classes.
    /// </summary>
    class Documentos
    {
        private string _Fecha;
        private string _CodigoCliente;
        private int _IdCliente;
        private string _Folio;
        private string _Serie;
        private string _Concepto;
        private string _UUID;
        private int _IdDocumento;
        private string _Error;
        private string _xML;
        private string _pDF;
        private string _RFCReceptor;
        private string _ID;


        public string Fecha { get => _Fecha; set => _Fecha = value; }
        /// <summary>
        /// Client code used as aCodigoCteProv on the document and as the key for finding the
        /// customer's address.
        /// </summary>
        public string CodigoCliente { get => _CodigoCliente; set => _CodigoCliente = value; }
        /// <summary>
        /// Written as the catalog ID when a new address is inserted.
        /// </summary>
        public int IdCliente { get => _IdCliente; set => _IdCliente = value; }
        public string Folio { get => _Folio; set => _Folio = value; }
        public string Serie { get => _Serie; set => _Serie = value; }
        public string Concepto { get => _Concepto; set => _Concepto = value; }
        public string UUID { get => _UUID; set => _UUID = value; }
        /// <summary>
        /// SDK ID of the created document. fAltaMovimiento attaches lines to it, and fAltaDocumento
        /// does not set it when the alta fails.
        /// </summary>
        public int IdDocumento { get => _IdDocumento; set => _IdDocumento = value; }
        /// <summary>
        /// SDK result code as text: "0" on success, or "99999" when an exception was caught while
        /// creating the document or a line.
        /// </summary>
        public string Error { get => _Error; set => _Error = value; }
        public string xML { get => _xML; set => _xML = value; }
        public string pDF { get => _pDF; set => _pDF = value; }
        public string RFCReceptor { get => _RFCReceptor; set => _RFCReceptor = value; }
        /// <summary>
        /// Holds the marketplace order Id as text, set by fAltaDocumento.
        /// </summary>
        public string ID { get => _ID; set => _ID = value; }
    }

    public class Parametros
    {
        private string _UsuarioComercial;
        private string _PasswordComercial;
        private string _NombreEmpresa;
        private string _DirectorioEmpresa;
        private string _BDD;
        private string _Certificado;
        private string _UsuarioSQL;
        private string _PasswordSQL;
        private string _ServidorSQL;
        private string _InstanciaSQL;
        private string _CantidadIntervaloTiempo;
        private string _URL;
        private string _SubDominio;
        private string _email;
        private string _password;
        private string _Factura;
        private string _Nota;
        private string _Timbrar;
        private string _Almacen;
        private string _Mostrador;
        private string _ClaveSat;
        private string _Bearer;
        private string _Categoria;

        public string UsuarioComercial { get => _UsuarioComercial; set => _UsuarioComercial = value; }
        public string PasswordComercial { get => _PasswordComercial; set => _PasswordComercial = value; }
        public string NombreEmpresa { get => _NombreEmpresa; set => _NombreEmpresa = value; }
        public string DirectorioEmpresa { get => _DirectorioEmpresa; set => _DirectorioEmpresa = value; }
        public string BDD { get => _BDD; set => _BDD = value; }
        /// <summary>
        /// Certificate value passed to fEmitirDocumento when stamping.
        /// </summary>
        public string Certificado { get => _Certificado; set => _Certificado = value; }
        public string UsuarioSQL { get => _UsuarioSQL; set => _UsuarioSQL = value; }
        public string PasswordSQL { get => _PasswordSQL; set => _PasswordSQL = value; }
        public string ServidorSQL { get => _ServidorSQL; set => _ServidorSQL = value; }
        public string InstanciaSQL { get => _InstanciaSQL; set => _InstanciaSQL = value; }
        public string CantidadIntervaloTiempo { get => _CantidadIntervaloTiempo; set => _CantidadIntervaloTiempo = value; }
        public string URL { get => _URL; set => _URL = value; }
        public string SubDominio { get => _SubDominio; set => _SubDominio = value; }
        public string email { get => _email; set => _email = value; }
        public string password { get => _password; set => _password = value; }
        /// <summary>
        /// Concept codes for the document: Nota is used when fAltaDocumento gets Tipo 3 and Factura
        /// otherwise. fTimbra always emits with Factura.
        /// </summary>
        public string Factura { get => _Factura; set => _Factura = value; }
        public string Nota { get => _Nota; set => _Nota = value; }
        public string Timbrar { get => _Timbrar; set => _Timbrar = value; } 
        /// <summary>
        /// Passed as aCodAlmacen on every movement.
        /// </summary>
        public string Almacen { get => _Almacen; set => _Almacen = value; }
        public string Mostrador { get => _Mostrador; set => _Mostrador = value; }
        /// <summary>
        /// Written to the CCLAVESAT field of each new product.
        /// </summary>
        public string ClaveSat { get => _ClaveSat; set => _ClaveSat = value; }
        public string Bearer { get => _Bearer; set => _Bearer = value; }
        public string Categoria { get => _Categoria; set => _Categoria = value; }
    }

    public class Configura
    {
        private int _DecimalesPrecioVenta;
        private int _DecimalesUnidades;
        private int _PreciosconIVA;
        private int _NumImpuestoIVA;
        private string _RFCEmisor;

        /// <summary>
        /// Decimal places Math.Round keeps on prices, for both the product's catalogue price and
        /// movement prices.
        /// </summary>
        public int DecimalesPrecioVenta { get => _DecimalesPrecioVenta; set => _DecimalesPrecioVenta = value; }
        /// <summary>
        /// Decimal places Math.Round keeps on movement quantities.
        /// </summary>
        public int DecimalesUnidades { get => _DecimalesUnidades; set => _DecimalesUnidades = value; }
        /// <summary>
        /// Compared to the int value of TipoProveedorCliente.Cliente; when the two are equal,
        /// tax-inclusive unit prices are used.
        /// </summary>
        public int PreciosconIVA { get => _PreciosconIVA; set => _PreciosconIVA = value; }
        /// <summary>
        /// Number appended to CPORCENTAJEIMPUESTO to choose which tax percent field of a movement
        /// receives the rate.
        /// </summary>
        public int NumImpuestoIVA { get => _NumImpuestoIVA; set => _NumImpuestoIVA = value; }
        public string RFCEmisor { get => _RFCEmisor; set => _RFCEmisor = value; }
        public int ENCRIPTA;
    }
}
