namespace MILEFEN.Survey.Common.Models
{
    /// <summary>
    /// A rule: Type names the validator, Operator a ValidationOperator, and Value the bound, with
    /// between bounds joined by CommonStatic.ValidatorMultiValueSeparator.
    /// </summary>
    public class Validation
    {
        public string Type { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
    }
}
