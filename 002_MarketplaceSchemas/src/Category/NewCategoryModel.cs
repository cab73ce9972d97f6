/*
 * Input for creating a category; a name and a description are required.
 */
using System.ComponentModel.DataAnnotations;

namespace MarketplaceSchemas.Category
{
    public class NewCategoryModel
    {

        [Required(ErrorMessage = "Debe proporcionar un nombre a la categoría.")]
        public string Name { get; set; }
        [Required(ErrorMessage = "Debe proporcionar una descripción a la categoría.")]
        public string Description { get; set; }
        /// <summary>
        /// A plain int, so an omitted parent arrives as 0.
        /// </summary>
        public int ParentCategoryId { get; set; }
        public bool ShowOnHomePage { get; set; }
        [Required]
        public bool Published { get; set; }
    }
}
