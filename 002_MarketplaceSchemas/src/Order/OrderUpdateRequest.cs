using System.ComponentModel.DataAnnotations;

namespace MarketplaceSchemas.Order
{
    /// <summary>
    /// Required only rejects a null array; an empty array passes validation. Ids arrive as strings,
    /// while the response reports them as int.
    /// </summary>
    public class OrderUpdateRequest
    {
        /// <summary>
        /// Lista de Id´s de orden a actualizar.
        /// </summary>
        [Required(ErrorMessage = "Listado de Id´s requerido")]
        public string[] OrderIdList { get; set; }
    }
}
