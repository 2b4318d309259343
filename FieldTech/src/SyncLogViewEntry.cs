using System;
using System.Text.RegularExpressions;

using FieldTech.Bll;

namespace FieldTech
{    // класс хранит запись журнале репликации,
     // как она отобаражется на странице SyncLogView
    public class SyncLogViewEntry
    {
        public string workorder_remote_id { get; set; }
        public string workorder_number { get; set; }
        /// <summary>
        /// Read-only and read from the shared hub on every access, so every entry reports the same
        /// current base rather than the one in use when it was logged.
        /// </summary>
        public string rel_url_base { get { return CfServicesHub.RelUrlBase;  } }
        public string rel_url { get; set; }

        /// <summary>
        /// текст записи в списке SyncLogView
        /// </summary>
        public string Text => $"{workorder_remote_id}: {workorder_number}: {rel_url}";

        /// <summary>
        /// какая дата/время репликации
        /// </summary>
        public DateTime sync_log_updated { get; set; }
        /// <summary>
        /// Detail formats both timestamps with "s", a sortable form without any time-zone offset.
        /// </summary>
        public DateTime sync_log_inserted { get; set; }

        /// <summary>
        /// детальная информация о записи
        /// </summary>
        public string Detail => $"{Regex.Replace(sync_action, @"\?.*", "")}: {http_status_code}: {sync_log_updated.ToString("s")}: {sync_log_inserted.ToString("s")}";
        /// <summary>
        /// Drops everything from the first '?' to the end, so "orders/5?x=1" shows as "orders/5".
        /// Regex.Replace throws on a null rel_url, so it must be set before this is read.
        /// </summary>
        public string rel_url_text => Regex.Replace(rel_url, @"\?.*", "");
        public string sync_action { get; set; }

        /// <summary>
        /// количество попыток увеличивается на единицу каждый раз когда обработчик репликации встречает эту запись
        /// </summary>
        public int retry_count { get; set; }
        // код ответа http
        public int http_status_code { get; set; }
    }
}
