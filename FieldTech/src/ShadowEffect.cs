using Xamarin.Forms;

namespace FieldTech
{
    /// <summary>
    /// Drop shadow drawn by the platform effect registered as "FieldTech.ShadowEffect"; with no
    /// such effect registered it does nothing.
    /// </summary>
    public class ShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }

        public ShadowEffect() : base("FieldTech.ShadowEffect")
        {
        }
    }
}
