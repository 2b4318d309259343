namespace FieldTech.ViewModel
{
    /// <summary>
    /// The asset list tabs. SurveyAssetListPage assigns these values, cast to int, to ListViewTopNavButton.
    /// </summary>
    public enum ListViewTopNavNumber
    {
        All = -3,
        ToDo = -2,
        Completed = -1,
        Removed = 0
    }
}
