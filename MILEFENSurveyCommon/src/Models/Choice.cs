/*
 * A selectable answer with a display label, a stored value and keyword text.
 */
namespace MILEFEN.Survey.Common.Models
{
    public class Choice
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public string Keywords { get; set; }
    }
}
