/*
 * Assigns a question its ordinal position and marks whether it is a secondary start point.
 */
using System;

namespace MILEFEN.Survey.Common.Models
{
    public class QuestionOrdinal
    {
        public Guid QuestionId { get; set; }
        public int Ordinal { get; set; }
        public bool IsSecondaryStart { get; set; }
    }
}
