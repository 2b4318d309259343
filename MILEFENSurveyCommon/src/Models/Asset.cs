/*
 * Asset record holding status text, description, inspection date, key/value properties and
 * status-icon mappings.
 */
using System;
using System.Collections.Generic;

namespace MILEFEN.Survey.Common.Models
{
    public class Asset : ModelBase
    {
        public string Status { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so it is DateTime.MinValue until set.
        /// </summary>
        public DateTime InspectedDate { get; set; }
        public string StatusIconPropertyName { get; set; }
        public string SortPropertyName { get; set; }
        /// <summary>
        /// Both lists start empty, so they are non-null after construction unless something assigns
        /// null to them.
        /// </summary>
        public List<Property> Properties { get; set; } = new List<Property>();
        public List<AssetStatusIcon> AssetStatusIcons { get; set; } = new List<AssetStatusIcon>();
    }
}
