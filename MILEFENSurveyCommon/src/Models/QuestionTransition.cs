/*
 * A transition rule: a validation, the expected success value and the question to go to.
 */
using System;

namespace MILEFEN.Survey.Common.Models
{
    public class QuestionTransition
    {
        public Guid? QuestionId { get; set; }
        public int Ordinal { get; set; }
        public Validation Validation { get; set; }
        public bool SuccessValue { get; set; }
        /// <summary>
        /// A string, while QuestionId is a Guid?, so comparing the two needs a conversion.
        /// </summary>
        public string SuccessQuestionId { get; set; }
    }
}
