using System;
using System.Collections.Generic;

namespace FieldTech.Models
{
    /// <summary>
    /// A work order as the server sends it; WorkOrderDataStore.ReplaceAllWorkOrderTable maps it to
    /// a WorkOrderTable row.
    /// </summary>
    public class WorkOrderDTO
    {
        /// <summary>
        /// The server's id, stored as WorkOrderRemoteId.
        /// </summary>
        public int Id { get; set; }
        public string WorkOrderNumber { get; set; }
        public BusinessStatus Status { get; set; }
        public int Priority { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime StartDate { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string StoreName { get; set; }
        public string ScopeOfWork { get; set; }
        public string WorkOrderType { get; set; }
        public int NumberOfTechnicians { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float? GeoFence { get; set; }
        public string Note { get; set; }
        public DateTime? CheckInTimestamp { get; set; }
        public DateTime? CheckOutTimestamp { get; set; }

        /// <summary>
        /// Image paths relative to CfServicesHub.RelUrlBase.
        /// </summary>
        public List<string> BeforeImageUrl { get; set; }
        public List<string> AfterImageUrl { get; set; }
        public string DocumentUrl { get; set; }

        /// <summary>
        /// The last check-in or check-out, or null.
        /// </summary>
        public TransactionLogDTO TransactionLog { get; set; }
    }
}
