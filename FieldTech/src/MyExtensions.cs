/*
 * IsNull can be called on a null reference, since extension calls need no instance.
 */
namespace FieldTech
{
    public static class MyExtensions
    {
        public static bool IsNull(this object o)
        {
            return o == null;
        }
    }
}
