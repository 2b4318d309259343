using SQLite;

namespace FieldTech.Tables
{
    /// <summary>
    /// One row per key and scope: the unique index makes InsertOrReplace replace only the row of
    /// the same key and scope.
    /// </summary>
    [Table("setting")]
    [Preserve(AllMembers = true)]
    public class SettingTable
    {
        [Column("key"), NotNull]
        [Indexed(Name = "setting_key_scope", Order = 1, Unique = true)]
        public string Key { get; set; }

        [Column("value")]
        public string Value { get; set; }

        [Column("scope"), NotNull]
        [Indexed(Name = "setting_key_scope", Order = 2, Unique = true)]
        public SettingScope Scope { get; set; }
    }
}
