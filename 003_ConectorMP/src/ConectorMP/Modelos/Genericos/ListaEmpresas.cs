namespace ConectorMP.Modelos.Genericos
{
    /// <summary>
    /// One company of the accounting system's installation, as the company list shows it.
    /// </summary>
    public class ListaEmpresas
    {
        public string NombreEmpresa { get; set; }
        public string RutaEmpresa { get; set; }
    }
}
