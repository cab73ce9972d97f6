/*
 * Plain property bag for one document: customer identifiers, folio, series and UUID, plus string
 * fields named for an error, XML and PDF. It holds no logic of its own.
 */
namespace ConectorMP.Modelos
{
    class Documentos
    {
        public string Fecha { get; set; }
        public string CodigoCliente { get; set; }
        public int IdCliente { get; set; }
        public string Folio { get; set; }
        public string Serie { get; set; }
        public string Concepto { get; set; }
        public string UUID { get; set; }
        public int IdDocumento { get; set; }
        public string Error { get; set; }
        public string xML { get; set; }
        public string pDF { get; set; }
        public string RFCReceptor { get; set; }
        public string ID { get; set; }
    }
}
