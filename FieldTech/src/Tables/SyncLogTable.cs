using System;
using SQLite;

namespace FieldTech.Tables
{
    /// <summary>
    /// One request waiting for the sync queue. Column names are those of the SQL in
    /// SyncLogView.xaml.cs.
    /// </summary>
    [Table("sync_log")]
    [Preserve(AllMembers = true)]
    public class SyncLogTable
    {
        [PrimaryKey, AutoIncrement]
        [Column("sync_log_id")]
        public int SyncLogId { get; set; }

        /// <summary>
        /// The work order's remote id, which SyncLogView joins on.
        /// </summary>
        [Column("workorder_id")]
        public int WorkOrderId { get; set; }

        [Column("rel_url")]
        public string RelUrl { get; set; }

        /// <summary>
        /// A SyncAction name.
        /// </summary>
        [Column("sync_action")]
        public string SyncAction { get; set; }

        [Column("sync_data")]
        public string SyncData { get; set; }

        [Column("content_type")]
        public string ContentType { get; set; }

        [Column("retry_count")]
        public int RetryCount { get; set; }

        /// <summary>
        /// 0 until a send is tried; 200 once sent.
        /// </summary>
        [Column("http_status_code")]
        public int HttpStatusCode { get; set; }

        [Column("sync_error_date")]
        public DateTime SyncErrorDate { get; set; }

        [Column("updated"), NotNull]
        public DateTime Updated { get; set; }

        [Column("inserted"), NotNull]
        public DateTime Inserted { get; set; }
    }
}
