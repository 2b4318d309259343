/*
 * Routes one property and rule pair to the validation context and returns its message, with an
 * empty string meaning the check passed. A null rule counts as passing; a null property is passed
 * on unchanged.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;
using System;

namespace MILEFEN.Survey.Services
{
    public class ValidationService : IValidationService
    {
        IValidationContext validationContext;

        public ValidationService(IValidationContext validationContext)
        {
            // A null context fails at construction rather than at the first Validate call.
            this.validationContext = validationContext ?? throw new ArgumentNullException("validationContext");
        }

        public string Validate(Property property, Validation validation)
        {
            if (validation == null)
            {
                return string.Empty;
            }
            return this.validationContext.Validate(property, validation);
        }
    }
    public interface IValidationService
    {
        string Validate(Property property, Validation validation);
    }
    public interface IValidationContext
    {
        string Validate(Property property, Validation validation);
    }
    public interface IValidator
    {
        string Validate(Property property, Validation validation);
    }
}
