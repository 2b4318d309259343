/*
 * Groups a workflow's transition rules with its question ordinals.
 */
using System.Collections.Generic;

namespace MILEFEN.Survey.Common.Models
{
    public class Workflow : ModelBase
    {
        /// <summary>
        /// Not initialized, so it is null on a new instance, while QuestionOrdinals starts as an
        /// empty list.
        /// </summary>
        public List<QuestionTransition> QuestionTransitions { get; set; }
        public List<QuestionOrdinal> QuestionOrdinals { get; set; } = new List<QuestionOrdinal>();
    }
}
