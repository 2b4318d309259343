/*
 * Holds one gallery entry's image and overlay sources, and raises PropertyChanged whenever either
 * is assigned so a bound view redraws it.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace FieldTech
{
    public class ListViewGalleryInfo : INotifyPropertyChanged
    {
        private ImageSource _overlay;

        public ImageSource Overlay
        {
            get { return _overlay; }
            // Raises the event on every assignment, even when the value is unchanged.
            set
            {
                _overlay = value;
                OnPropertyChanged(nameof(Overlay));
            }
        }

        private ImageSource _image;

        public ImageSource Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged(nameof(Image));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
