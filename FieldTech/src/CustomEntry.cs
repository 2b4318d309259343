/*
 * Subclasses the Xamarin.Forms Entry without adding members; its constructor only calls the base
 * constructor.
 */
using Xamarin.Forms;

namespace FieldTech
{
    public class CustomEntry : Entry
    {
        public CustomEntry() : base()
        {
        }
    }
}
