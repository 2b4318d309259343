/*
 * Maps one work order row in the local SQLite database through sqlite-net attributes. Each
 * property becomes one column, holding location, scheduling, check-in and check-out times, file
 * links and audit timestamps; the class itself has no behavior.
 */
using System;
using SQLite;

namespace FieldTech.Tables
{
    /// <summary>
    /// Rows go to table "workorder". The Preserve attribute below keeps every member from being
    /// stripped by the linker, because sqlite-net finds columns by reflection.
    /// </summary>
    [Table("workorder")]
    [Preserve(AllMembers = true)]
    public class WorkOrderTable
    {
        /// <summary>
        /// SQLite assigns this key on insert, so it stays 0 until the row is saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        [Column("workorder_id")]
        public int WorkOrderId { get; set; }

        /// <summary>
        /// Separate from the local key and not marked unique or indexed, so the table accepts
        /// duplicate values.
        /// </summary>
        [Column("workorder_remote_id")]
        public int WorkOrderRemoteId { get; set; }

        [Column("business_status"), NotNull]
        public BusinessStatus BusinessStatus { get; set; }

        [Column("workorder_number")]
        public string WorkOrderNumber { get; set; }

        [Column("priority")]
        public int Priority { get; set; }

        [Column("due_date")]
        public DateTime DueDate { get; set; }

        [Column("start_date")]
        public DateTime StartDate { get; set; }

        [Column("address")]
        public string Address { get; set; }

        [Column("city")]
        public string City { get; set; }

        [Column("state")]
        public string State { get; set; }

        [Column("zip")]
        public string Zip { get; set; }

        [Column("store_name")]
        public string StoreName { get; set; }

        [Column("scope_of_work")]
        public string ScopeOfWork { get; set; }

        [Column("number_of_technicians")]
        public int NumberOfTechnicians { get; set; }

        /// <summary>
        /// NotNull cannot reject anything on a value-type property, so an unset coordinate is
        /// stored as 0.
        /// </summary>
        [Column("latitude"), NotNull]
        public double Latitude { get; set; }

        [Column("longitude"), NotNull]
        public double Longitude { get; set; }

        /// <summary>
        /// Nullable, so a row may have no geofence, unlike the coordinates above.
        /// </summary>
        [Column("geofence")]
        public float? GeoFence { get; set; }

        [Column("note")]
        public string Note { get; set; }

        [Column("check_in_timestamp")]
        public DateTime CheckInTimestamp { get; set; }

        [Column("check_out_timestamp")]
        public DateTime CheckOutTimestamp { get; set; }

        [Column("before_image_url")]
        public string BeforeImageUrl { get; set; }

        [Column("after_image_url")]
        public string AfterImageUrl { get; set; }

        [Column("document_url")]
        public string DocumentUrl { get; set; }

        [Column("workorder_type")]
        public string WorkOrderType { get; set; }

        [Column("transaction_log")]
        public string TransactionLog { get; set; }

        /// <summary>
        /// A DateTime is never null, so an unset audit time is stored as DateTime.MinValue rather
        /// than rejected.
        /// </summary>
        [Column("updated"), NotNull]
        public DateTime Updated { get; set; }

        [Column("inserted"), NotNull]
        public DateTime Inserted { get; set; }
    }
}
