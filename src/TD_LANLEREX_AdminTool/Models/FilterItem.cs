/*
 * Holds one name/value filter pair; both strings start empty, not null.
 */
namespace TD_LANLEREX_AdminTool.Models
{
    public class FilterItem
    {
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }
}
