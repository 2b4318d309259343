/*
 * A survey question with its text, validation, choices, target property name and option strings.
 */
using System.Collections.Generic;

namespace MILEFEN.Survey.Common.Models
{
    public class Question : ModelBase
    {
        public string Title { get; set; }
        public string Verbiage { get; set; }
        public Validation Validation { get; set; }
        /// <summary>
        /// Choices and Options are not initialized, so they are null on a new instance, unlike the
        /// lists on Asset and Survey.
        /// </summary>
        public List<Choice> Choices { get; set; }
        public bool IsMultiSelect { get; set; }
        public string PropertyName { get; set; }
        public string ChoiceFilterPropertyName { get; set; }
        public bool SaveOnTransition { get; set; }
        public List<string> Options { get; set; }
    }
}
