using System.ComponentModel;
using System.Windows.Input;

namespace FieldTech
{
    /// <summary>
    /// The account fields are plain auto-properties; the page raises their change events after it
    /// loads them.
    /// </summary>
    public class AccountInfoViewModel : INotifyPropertyChanged
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }

        public ICommand ButtonForgotPasswordCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        #region INotify implementation
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
