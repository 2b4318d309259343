/*
 * Selects the validator for a rule by the rule's type text and runs it, creating a fresh validator
 * on every call. The map keys are each validator's ValidationType enum name.
 */
using System;
using System.Collections.Generic;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;

namespace MILEFEN.Survey.Services
{
    public class ValidatorContext : IValidationContext
    {
        private ISurveyResourceManager _surveyResourceManager;
        private Dictionary<string, Func<IValidator>> _mappedValidators;

        public ValidatorContext(ISurveyResourceManager surveyResourceManager)
        {
            _surveyResourceManager = surveyResourceManager;
            _mappedValidators = new Dictionary<string, Func<IValidator>>();
            BuildValidatorMap();
        }

        private void BuildValidatorMap()
        {
            // Clear keeps the rebuild repeatable; Add throws ArgumentException if two validators
            // report the same type name.
            _mappedValidators.Clear();
            _mappedValidators.Add(StringValidator.ValidationType.ToString(), () => new StringValidator(_surveyResourceManager));
            _mappedValidators.Add(IntValidator.ValidationType.ToString(), () => new IntValidator(_surveyResourceManager));
            _mappedValidators.Add(FloatValidator.ValidationType.ToString(), () => new FloatValidator(_surveyResourceManager));
            _mappedValidators.Add(DoubleValidator.ValidationType.ToString(), () => new DoubleValidator(_surveyResourceManager));
            _mappedValidators.Add(BooleanValidator.ValidationType.ToString(), () => new BooleanValidator(_surveyResourceManager));
            _mappedValidators.Add(DateValidator.ValidationType.ToString(), () => new DateValidator(_surveyResourceManager));
        }

        public string Validate(Property property, Validation validation)
        {
            // The lookup is exact and case-sensitive, so a type that differs in case from the enum
            // name, such as "string" for "String", throws KeyNotFoundException before the
            // validator's own case-insensitive check runs; a null type throws
            // ArgumentNullException.
            return _mappedValidators[validation.Type].Invoke().Validate(property, validation);
        }
    }
}
