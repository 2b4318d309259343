/*
 * Checks a text survey answer against one rule and returns an empty string on success or a
 * resource message on failure. Unlike the numeric validators it converts nothing and does not
 * require an answer: nullorempty and notnullorempty test presence, while equal and notequal
 * compare the answer with the rule value case-insensitively. Any other operator returns the
 * not-found message.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using System;

namespace MILEFEN.Survey.Services
{
    public class StringValidator : ValidatorBase, IValidator
    {
        public StringValidator(ISurveyResourceManager surveyResourceManager) : base(surveyResourceManager)
        {
        }

        public new static ValidationType ValidationType { get { return ValidationType.String; } }

        public override string Validate(Property property, Validation validation)
        {
            // Validate validation.Type is even Type we are
            if (validation.Type.ToLower() != ValidationType.ToString().ToLower())
            {
                // A type mismatch throws rather than returning text.
                throw new Exception(srm.GetResource("typeOfValidation") + " " + ValidationType.ToString() + ".");
            }

            // Try to get value to validate
            string actualValue = property.Value;
            // Both strings are compared as given; no trimming is done, so " yes" does not equal
            // "yes".
            string valueToValidateTo = validation.Value;

            // Validate Operator.IsEmpty
            if (validation.Operator.ToLower() == ValidationOperator.nullorempty.ToString())
            {
                // A value of only spaces counts as present here, so it fails nullorempty and
                // passes notnullorempty.
                if (!string.IsNullOrEmpty(property.Value))
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeEmpty");
                }
                else
                {
                    return string.Empty;
                }
            }

            // Validate Operator.IsNotEmpty
            if (validation.Operator.ToLower() == ValidationOperator.notnullorempty.ToString())
            {
                if (string.IsNullOrEmpty(property.Value))
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustNotBeEmpty");
                }
                else
                {
                    return string.Empty;
                }
            }

            // Validate Operator.IsEqual
            if (validation.Operator.ToLower() == ValidationOperator.equal.ToString())
            {
                // InvariantCultureIgnoreCase makes "YES" equal "yes"; a null answer equals only a
                // null rule value, so a null answer fails equal against an empty rule value.
                if (!string.Equals(actualValue, valueToValidateTo, StringComparison.InvariantCultureIgnoreCase))
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustEqual") + " " + validation.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            // Validate Operator.IsNotEqual
            if (validation.Operator.ToLower() == ValidationOperator.notequal.ToString())
            {
                if (string.Equals(actualValue, valueToValidateTo, StringComparison.InvariantCultureIgnoreCase))
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustNotEqual") + " " + validation.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            // Operators such as lessthan or between are not handled for strings and land here.
            return srm.GetResource("validationOperatorNotFound") ?? "";
        }
    }
}
