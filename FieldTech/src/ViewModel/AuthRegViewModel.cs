/*
 * Holds the registration form's entered values and the commands for the register button and the
 * info image tap, for a view to bind to. The string properties are plain auto-properties, so
 * changing them raises no change event.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace FieldTech.ViewModel
{
    public class AuthRegViewModel : INotifyPropertyChanged
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string ConfirmEmailAddress { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
        public string AffiliateId { get; set; }

        public ICommand ButtonRegisterCommand { get; set; }
        public ICommand InfoImageTapCommand { get; set; }

        #region Update
        /// <summary>
        /// Assigns only when the new value differs and returns whether it did. It raises no event
        /// itself, so a caller that wants bindings to update must call OnPropertyChanged
        /// afterwards.
        /// </summary>
        private bool SetProperty<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (object.Equals(storage, value))
                return false;
            storage = value;
            return true;
        }

        #endregion Update
        #region INotify implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion //INotify implemenation
    }
}
