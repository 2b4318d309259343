/*
 * Work-order header data for a survey, including location, service level and extra properties.
 */
using System;
using System.Collections.Generic;

namespace MILEFEN.Survey.Common.Models
{
    public class SurveyDetails
    {
        /// <summary>
        /// A Guid, so it is Guid.Empty until set.
        /// </summary>
        public Guid SurveyTemplateId { get; set; }
        public string Version { get; set; }
        public string WorkOrderNumber { get; set; }
        public string WorkOrderType { get; set; }
        /// <summary>
        /// Named as it stands; serialized member names follow this spelling.
        /// </summary>
        public bool IsSignaureRequired { get; set; }
        /// <summary>
        /// Stored as a string, so no date format is parsed or checked here.
        /// </summary>
        public string ExpirationDate { get; set; }
        public string StoreName { get; set; }
        public string Address { get; set; }
        public string Description { get; set; }
        public string ServiceLevel { get; set; }
        /// <summary>
        /// Non-nullable doubles, so an unset position reads as 0, 0.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string ScopeOfWork { get; set; }
        public List<Property> Properties { get; set; } = new List<Property>();
    }
}
