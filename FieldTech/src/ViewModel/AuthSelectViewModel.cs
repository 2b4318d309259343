/*
 * Exposes five settable commands for a view to bind: sign-in, register, external maps, embedded
 * maps and a clear-cache toolbar action. It holds no other state, so the owner assigns the
 * handlers after construction.
 */
using System;
using System.Windows.Input;

namespace FieldTech.ViewModel
{
    public class AuthSelectViewModel : System.ComponentModel.INotifyPropertyChanged
	{
        public ICommand ToolbarClearCache { get; set; }
        public ICommand ButtonSignInCommand { get; set; }
        public ICommand ButtonRegisterCommand { get; set; }
		public ICommand ButtonExternalMapsCommand { get; set; }
		public ICommand ButtonEmbeddedMapsCommand { get; set; }
		
        #region Update
        /// <summary>
        /// Assigns only when the value differs and returns true in that case. No event is raised
        /// here, so OnPropertyChanged must be called separately to notify bindings.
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
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion //INotify implemenation
    }
}
