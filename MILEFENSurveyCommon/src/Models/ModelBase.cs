using System;

namespace MILEFEN.Survey.Common.Models
{
    /// <summary>
    /// Shared members of the survey models; the repository matches array elements on these.
    /// </summary>
    public class ModelBase
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsActive { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
