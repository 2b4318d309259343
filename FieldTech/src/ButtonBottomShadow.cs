/*
 * Defines a Button subtype with no added members or behaviour.
 */
using Xamarin.Forms;

namespace FieldTech
{
    public class ButtonBottomShadow : Button
    {
        public ButtonBottomShadow()
        {
        }
    }
}
