// Stand-in for Xamarin.Forms.GoogleMaps: the Map view holds its pins and raises PinClicked when a pin is tapped; with
// no screen, nothing is drawn and nothing reads the camera that InitialCameraUpdate and MoveCamera set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    /// <summary>Where the camera moves to; with nothing drawn, no one reads it.</summary>
    public sealed class CameraUpdate
    {
        internal CameraUpdate()
        {
        }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPositionZoom(Position position, double zoom) => new CameraUpdate();
    }

    /// <summary>A pin's picture, named by the image file bundled with the app.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName)
        {
            BundleName = bundleName;
        }

        public string BundleName { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName);
    }

    public class Pin
    {
        public string Label { get; set; }
        public Position Position { get; set; }
        public bool IsDraggable { get; set; }
        public object Tag { get; set; }
        public BitmapDescriptor Icon { get; set; }
    }

    public class PinClickedEventArgs : EventArgs
    {
        internal PinClickedEventArgs(Pin pin)
        {
            Pin = pin;
        }

        public Pin Pin { get; }
    }

    public class Map : View
    {
        public bool MyLocationEnabled { get; set; }

        public CameraUpdate InitialCameraUpdate { get; set; }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public void MoveCamera(CameraUpdate cameraUpdate)
        {
        }

        /// <summary>What a tap on the pin does: raises PinClicked.</summary>
        public void SendPinClicked(Pin pin)
        {
            PinClicked?.Invoke(this, new PinClickedEventArgs(pin));
        }
    }
}
