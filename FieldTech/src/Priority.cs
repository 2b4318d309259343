/*
 * Named int values for work order Priority; Emergency is the lowest.
 */
namespace FieldTech
{
    public static class Priority
    {
        public const int Emergency = 1;
        public const int Two = 2;
        public const int Three = 3;
        public const int Six = 6;
    }
}
