// Stand-in for Xamarin.Forms.Platform.Android.PageRenderer: made through the Registrar for a page whose type an
// [assembly: ExportRenderer] names, when that page first appears; it draws nothing.
using System;

namespace Xamarin.Forms.Platform.Android
{
    public class PageRenderer : IRegisterable
    {
        internal void SetElement(Page page)
        {
            OnElementChanged(new ElementChangedEventArgs<Page>(page));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        internal ElementChangedEventArgs(TElement newElement)
        {
            NewElement = newElement;
        }

        public TElement NewElement { get; }
    }
}

namespace Xamarin.Forms
{
    /// <summary>Stand-in for the platform's ExportRendererAttribute: names the renderer of a type of element.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
