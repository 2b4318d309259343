/*
 * Checks a boolean survey answer against one rule and returns an empty string when it passes or a
 * resource-built message when it fails. Validate first insists that the rule's type names this
 * validator, converts the rule value, and rejects an empty answer. It then either only tests that
 * the answer parses (isbool), or converts the answer and compares it using equal or notequal.
 * Every other operator falls through to the not-found message.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using System;

namespace MILEFEN.Survey.Services
{
    class BooleanValidator : ValidatorBase, IValidator
    {
        public BooleanValidator(ISurveyResourceManager surveyResourceManager) : base(surveyResourceManager)
        {
        }

        public new static ValidationType ValidationType { get { return ValidationType.Boolean; } }

        /// <summary>
        /// Only a type mismatch is thrown; every other failure, including an unparsable answer, is
        /// returned as text.
        /// </summary>
        public override string Validate(Property property, Validation validation)
        {
            // Validate validation.Type is even Type we are
            if (validation.Type.ToLower() != ValidationType.ToString().ToLower())
            {
                throw new Exception(srm.GetResource("typeOfValidation") + " " + ValidationType.ToString() + ".");
            }

            // Try to get value to validate
            Boolean actualValue = false;
            // The rule value is converted before the equality operators are checked, so a rule
            // value that is not "true" or "false" throws; IsBool needs no rule value.
            Boolean valueToValidateTo = validation.Operator.ToLower() != ValidationOperator.isbool.ToString() && Convert.ToBoolean(validation.Value);

            // Check in property has value
            if (string.IsNullOrEmpty(property.Value))
            {
                // This check runs after the rule value is converted, so a bad rule value throws
                // even when the answer is empty.
                return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustHaveValue");
            }

            // Handle Operator.IsBool
            if (validation.Operator.ToLower() == ValidationOperator.isbool.ToString())
            {
                Boolean testVal = false;
                // bool.TryParse accepts "true" or "false" in any letter case with surrounding
                // white space, so "True " passes and "yes" or "1" fail.
                if (!bool.TryParse(property.Value, out testVal))
                {
                    return "\"" + property.Value + "\" " + srm.GetResource("couldNotBeConverted") + " " + srm.GetResource("toBool");
                }
                else
                {
                    return string.Empty;
                }
            }

            // Test we CAN convert the property value using our test type
            try
            {
                actualValue = Convert.ToBoolean(property.Value);
            }
            catch (Exception ex)
            {
                // The message includes ex.ToString(), the whole exception text with type and stack
                // trace, not just its message.
                return srm.GetResource("errorCouldNotConvertTo") + " " + ValidationType.ToString() + ". " + srm.GetResource("exception") + ": " + ex.ToString();
            }

            // Validate Operator.IsEqual
            if (validation.Operator.ToLower() == ValidationOperator.equal.ToString())
            {
                if (actualValue != valueToValidateTo)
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
                if (actualValue == valueToValidateTo)
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustNotEqual") + " " + validation.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            // A null resource becomes an empty string, which is the same value a passing check
            // returns.
            return srm.GetResource("validationOperatorNotFound") ?? "";
        }
    }
}
