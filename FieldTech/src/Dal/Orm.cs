using System.IO;
using System.Threading;
using FieldTech.Tables;
using SQLite;

namespace FieldTech.Dal
{
    /// <summary>
    /// The app's sqlite database. Inside this class the member FieldTech hides the FieldTech
    /// namespace.
    /// </summary>
    public static class Orm
    {
        public static SQLiteConnection FieldTech;

        /// <summary>
        /// Guards work-order changes that the sync queue makes.
        /// </summary>
        public static SemaphoreSlim FieldTechCriticalRegion = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Opens the database file in Globals.DocumentDir and creates any missing table. Runs on
        /// every sign-in, so it opens the file again, which may have been deleted since.
        /// </summary>
        public static void Initialize()
        {
            FieldTech = new SQLiteConnection(Path.Combine(Globals.DocumentDir, "FieldTech.sqlite"));
            FieldTech.CreateTable<WorkOrderTable>();
            FieldTech.CreateTable<SettingTable>();
            FieldTech.CreateTable<SyncLogTable>();
        }
    }
}
