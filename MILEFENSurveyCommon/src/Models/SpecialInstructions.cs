/*
 * Special-instruction text and properties; the list starts empty.
 */
using System.Collections.Generic;

namespace MILEFEN.Survey.Common.Models
{
    public class SpecialInstructions
    {
        public string Description { get; set; }
        public string Verbiage { get; set; }
        public List<Property> Properties { get; set; } = new List<Property>();
    }
}
