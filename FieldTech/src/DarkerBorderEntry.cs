using Xamarin.Forms;

namespace FieldTech
{
    /// <summary>
    /// Adds no behaviour to Entry; a distinct type lets a platform renderer draw a darker border.
    /// </summary>
    public class DarkerBorderEntry : Entry
    {
        public DarkerBorderEntry() : base()
        {
        }
    }
}
