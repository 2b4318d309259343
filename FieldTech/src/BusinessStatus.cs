namespace FieldTech
{
    /// <summary>
    /// Stored as its number; the numbers are the MainPage filter codes.
    /// </summary>
    public enum BusinessStatus
    {
        Open = 0,
        Completed = 1,
        OnSite = 2
    }
}
