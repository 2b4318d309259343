/*
 * Carries the sign-in form's email and password, plus commands for the sign-in and forgot-password
 * buttons. These are plain auto-properties, so values changed in code do not notify the view.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace FieldTech.ViewModel
{
    public class AuthSignInViewModel : INotifyPropertyChanged
    {
        public string EmailAddress { get; set; }
        public string Password { get; set; }

        public ICommand ButtonForgotPasswordCommand { get; set; }
        public ICommand ButtonSignInCommand { get; set; }

        #region Update
        /// <summary>
        /// Returns false and leaves storage untouched when the values are equal. Otherwise it
        /// assigns and returns true, without raising PropertyChanged.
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
