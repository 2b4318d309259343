/*
 * Wraps one image source for a carousel item to bind to.
 */
using Xamarin.Forms;

namespace FieldTech
{
    public class CarouselModel
    {
        public ImageSource ImageSource { get; set; }
    }
}
