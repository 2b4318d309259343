/*
 * A model item carrying one string of data.
 */
namespace MILEFEN.Survey.Common.Models
{
    public class Resource : ModelBase
    {
        public string Data { get; set; }
    }
}
