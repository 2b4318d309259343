namespace FieldTech.Tables
{
    /// <summary>
    /// Where a setting comes from; for one key the highest scope wins.
    /// </summary>
    public enum SettingScope
    {
        Server = 0,
        User = 1
    }
}
