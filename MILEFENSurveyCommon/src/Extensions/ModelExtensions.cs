/*
 * Looks up a property's value by name in a list of Property items.
 */
using MILEFEN.Survey.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MILEFEN.Survey.Common.Extensions
{
    public static class ModelExtensions
    {
        /// <summary>
        /// Returns the Value of the first item whose Name matches ignoring case, so of "Color" and
        /// "color" the earlier one wins. Returns null when nothing matches. A null list throws from
        /// FirstOrDefault.
        /// </summary>
        public static string Value(this List<Property> property, string name)
        {
            return property.FirstOrDefault(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }
    }
}
