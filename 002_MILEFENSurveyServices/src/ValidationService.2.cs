using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Exceptions;
using MILEFEN.Survey.Common.Extensions;
using MILEFEN.Survey.Common.Models;
using MILEFEN.Survey.Services.DAL;
using Microsoft.Extensions.Logging;

namespace MILEFEN.Survey.Services
{
    /// <summary>
    /// Each Validate returns a string result for one property checked against one validation rule.
    /// </summary>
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
