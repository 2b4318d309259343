using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using System;

namespace MILEFEN.Survey.Services
{
    /// <summary>
    /// Entry point for validating a property; it delegates to the validation context by rule type.
    /// </summary>
    public class ValidationService : IValidationService
    {
        IValidationContext validationContext;

        public ValidationService(IValidationContext validationContext)
        {
            this.validationContext = validationContext ?? throw new ArgumentNullException("validationContext");
        }

        public string Validate(Property property, Validation validation)
        {
            // A property with no validation rule always passes: empty string means no error.
            if (validation == null)
            {
                return string.Empty;
            }
            return this.validationContext.Validate(property, validation);
        }
    }
}
