using System;
using System.Collections.Generic;

namespace MILEFEN.Survey.Common.Models
{
    public class Property : ModelBase
    {
        public string Value { get; set; }
        public string Label { get; set; }
        public DateTime ModifiedDate { get; set; }
        /// <summary>
        /// VisibilityClaimTags names; starts empty so claim lookups work on every property.
        /// </summary>
        public List<string> VisibilityClaims { get; set; } = new List<string>();
    }
}
