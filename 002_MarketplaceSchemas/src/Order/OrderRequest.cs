using System;

namespace MarketplaceSchemas.Order
{
    /// <summary>
    /// Asks for one order by id or for orders within a date range.
    /// </summary>
    public class OrderRequest
    {
        /// <summary>
        /// Id  de orden a solicitar
        /// </summary>
        public int OrderId { get; set; }
        /// <summary>
        /// Filtro de fechas para obtener las ordenes correspondientes al rango de fechas indicado
        /// </summary>
        public OrderRequestFilter OrderDateFilter { get; set; }
    }

    /// <summary>
    /// Both dates are non-nullable, so an unset filter carries DateTime.MinValue rather than null.
    /// </summary>
    public class OrderRequestFilter {
        /// <summary>
        /// Fecha de inicio de búsqueda
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Fecha fin de búsqueda
        /// </summary>
        public DateTime EndDate { get; set; }
    }
}
