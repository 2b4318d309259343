// Stand-in for Syncfusion.Xamarin.SfImageEditor's settings and event types: the pen, the toolbar and its items, and
// the arguments of the editor's events.
using System;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum ShapeType { Rectangle, Path }

    public enum Mode { Stroke }

    public enum PanningMode { SingleFinger }

    /// <summary>How a shape or the pen draws: its colour, its opacity (0 to 1) and, for a rectangle, where it lies.</summary>
    public class PenSettings
    {
        public Color Color { get; set; } = Color.Black;
        public Mode Mode { get; set; }
        public double Opacity { get; set; } = 1;
        public Rectangle Bounds { get; set; }
    }

    public class HeaderToolbarItem
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        internal ToolbarItemSelectedEventArgs(HeaderToolbarItem toolbarItem)
        {
            ToolbarItem = toolbarItem;
        }

        public HeaderToolbarItem ToolbarItem { get; }
    }

    /// <summary>The editor's toolbar: its items, shown while IsVisible, and the event a tap on one raises.</summary>
    public class ToolbarSettings
    {
        bool isVisible = true;

        internal ToolbarSettings()
        {
            ToolbarItems.CollectionChanged += (sender, e) => Changed?.Invoke();
        }

        internal event Action Changed;

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                Changed?.Invoke();
            }
        }

        public ObservableCollection<HeaderToolbarItem> ToolbarItems { get; } = new ObservableCollection<HeaderToolbarItem>();

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        internal void Select(HeaderToolbarItem item) => ToolbarItemSelected?.Invoke(this, new ToolbarItemSelectedEventArgs(item));
    }

    public class ImageSavingEventArgs : EventArgs
    {
        internal ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }

        /// <summary>Set by a handler that stores the picture itself; this editor never writes a copy of its own.</summary>
        public bool Cancel { get; set; }
    }

    public class ImageEditedEventArgs : EventArgs
    {
    }
}
