/*
 * Builds a page that, when created, loads sync log rows joined to their work orders and shows them
 * in its list, highest sync_log_id first.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using FieldTech.Dal;

[assembly: Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
namespace FieldTech
{
    public partial class SyncLogView : ContentPage
    {
        public SyncLogView()
        {
            // Must run before ListView is used, because it creates the elements named in the XAML.
            InitializeComponent();

            // The inner join drops any sync_log row whose workorder_id matches no
            // workorder_remote_id.
            var list = FieldTech.Dal.Orm.FieldTech.Query<SyncLogViewEntry>(@"
                select
                    workorder_remote_id, retry_count, workorder_number, 
                    rel_url, sync_log.updated as sync_log_updated, sync_log.inserted as sync_log_inserted, 
                    sync_action, http_status_code 
                from sync_log 
                    inner join workorder on sync_log.workorder_id = workorder.workorder_remote_id 
                order by sync_log.sync_log_id desc
            ");

            // The query runs only here in the constructor, so the list reflects the table as it
            // was when the page was built.
            ListView.ItemsSource = list;
        }
    }
}
