/*
 * Subclasses the Xamarin.Forms Button without adding members; its constructor only calls the base
 * constructor.
 */
using Xamarin.Forms;

namespace FieldTech
{
    public class RoundButton : Button
    {
        public RoundButton() : base()
        {
        }
    }
}
