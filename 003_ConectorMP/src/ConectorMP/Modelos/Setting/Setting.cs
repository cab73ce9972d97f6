/*
 * Name/value setting with optional store and record identifiers.
 */
namespace ConectorMP.Modelos.Setting

{
    public class Setting
    {

        public string Name { get; set; }
        public string Value { get; set; }
        public int? StoreId { get; set; }
        public int? Id { get; set; }
    }
}
