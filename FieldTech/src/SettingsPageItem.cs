namespace FieldTech
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Settings page item: one entry of the side menu
    /// </summary>
    public class SettingsPageItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the title; the template selector picks the cell by it
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the page type that selecting the item opens
        /// </summary>
        public Type TargetType { get; set; }

        /// <summary>
        /// Gets or sets the handler run when the item is selected
        /// </summary>
        public Action<SettingsPageItem> OnItemSelected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item's detail panel is open
        /// </summary>
        public bool DetailViewOpen { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the offers entry shows; the entry is only listed
        /// when offers may be used
        /// </summary>
        public bool IsOffersVisible { get; set; } = true;

        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed event
        /// </summary>
        /// <param name="propertyName">Property name</param>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
