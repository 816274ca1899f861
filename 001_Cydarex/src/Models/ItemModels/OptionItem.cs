/*
 * Pairs a label with an untyped value and a selected flag.
 */
namespace Cydarex.Models.ItemModels
{
    public class OptionItem
    {
        public string LabelText { get; set; }
        public object Value { get; set; }
        public bool IsSelected { get; set; }
    }
}
