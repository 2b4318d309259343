/*
 * Maps a status value and property name to an icon name.
 */
namespace MILEFEN.Survey.Common.Models
{
    public class AssetStatusIcon
    {
        public string StatusValue { get; set; }
        public string PropertyName { get; set; }
        public string IconName { get; set; }
    }
}
