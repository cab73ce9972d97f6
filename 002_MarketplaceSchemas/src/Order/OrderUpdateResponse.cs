using System.Collections.Generic;

namespace MarketplaceSchemas.Order
{
    /// <summary>
    /// Overall outcome of a bulk update. ActionSuccess describes the whole call, and each entry in
    /// OrdersUpdateStatus describes one order.
    /// </summary>
    public class OrderUpdateResponse
    {
        /// <summary>
        /// Lista de resultado de actualización
        /// </summary>
        public List<OrderpdateStatus> OrdersUpdateStatus { get; set; }
        /// <summary>
        /// Acción exitosa
        /// </summary>
        public bool ActionSuccess { get; set; }
        /// <summary>
        /// Mensaje de error.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Result for a single order in a bulk update.
    /// </summary>
    public class OrderpdateStatus
    {
        /// <summary>
        /// Id de orden
        /// </summary>
        public int OrderId { get; set; }
        /// <summary>
        /// Actualización exitosa
        /// </summary>
        public bool UpdateSuccess { get; set; }
        /// <summary>
        /// Mensaje en caso de error.
        /// </summary>
        public string Message { get; set; }
    }
}
