/*
 * Shared base for the typed validators, holding the resource manager they read messages from.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;

namespace MILEFEN.Survey.Services
{
    public abstract class ValidatorBase : IValidator
    {
        public ISurveyResourceManager srm;

        /// <summary>
        /// Static, so not polymorphic: each validator hides it with its own, and callers must name
        /// the concrete class.
        /// </summary>
        public static ValidationType ValidationType { get { return ValidationType.none; } }

        public ValidatorBase(ISurveyResourceManager surveyResourceManager)
        {
            this.srm = surveyResourceManager;
        }

        public abstract string Validate(Property property, Validation validation);
    }
}
