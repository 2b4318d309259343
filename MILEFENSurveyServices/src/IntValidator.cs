/*
 * Checks a 32-bit integer survey answer against one rule and returns an empty string on success or
 * a resource message on failure. Validate checks the rule type, converts the rule value to Int32
 * for operators that take one, and rejects an empty answer. It then either only tests parsing
 * (isint), or converts the answer and applies one comparison; between reads two bounds from the
 * rule value. Other operators get the not-found message.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using System;

namespace MILEFEN.Survey.Services
{
    class IntValidator : ValidatorBase, IValidator
    {
        public IntValidator(ISurveyResourceManager surveyResourceManager) : base(surveyResourceManager)
        {
        }

        public new static ValidationType ValidationType { get { return ValidationType.Int; } }

        /// <summary>
        /// A mismatched rule type throws; every answer-side failure comes back as text instead.
        /// </summary>
        public override string Validate(Property property, Validation validation)
        {
            // Validate validation.Type is even Type we are
            if (validation.Type.ToLower() != ValidationType.ToString().ToLower())
            {
                throw new Exception(srm.GetResource("typeOfValidation") + " " + ValidationType.ToString() + ".");
            }

            // Try to get value to validate
            Int32 actualValue = 0;
            // For every operator except IsBetween and IsInt, the rule value must convert to Int32; a
            // decimal such as "2.5" throws FormatException here, before the property is examined.
            Int32 valueToValidateTo = validation.Operator.ToLower() != ValidationOperator.between.ToString() && validation.Operator.ToLower() != ValidationOperator.isint.ToString() ? Convert.ToInt32(validation.Value) : 0;

            // Check in property has value
            if (string.IsNullOrEmpty(property.Value))
            {
                // The message repeats the empty value, so it reads as the label followed by two
                // spaces and the mustHaveValue text.
                return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustHaveValue");
            }

            // Handle Operator.IsInt
            if (validation.Operator.ToLower() == ValidationOperator.isint.ToString())
            {
                Int32 testVal = 0;
                // Int32.TryParse rejects decimals such as "2.5" and values outside the Int32
                // range, such as "3000000000", without throwing.
                if (!Int32.TryParse(property.Value, out testVal))
                {
                    return "\"" + property.Value + "\" " + srm.GetResource("couldNotBeConverted") + " " + srm.GetResource("toInt");
                }
                else
                {
                    return string.Empty;
                }
            }

            // Test we CAN convert the property value using our test type
            try
            {
                // Convert.ToInt32 throws FormatException or OverflowException for the same kinds
                // of text; the catch turns either into a short message.
                actualValue = Convert.ToInt32(property.Value);
            }
            catch (Exception)
            {
                // Unlike the float and double validators, the exception text is not appended.
                return srm.GetResource("errorCouldNotConvertTo") + " " + ValidationType.ToString() + ".";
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

            // Validate Operator.IsLess
            if (validation.Operator.ToLower() == ValidationOperator.lessthan.ToString())
            {
                // With rule 10, lessthan fails for 10 and passes for 9, while lessthanorequalto
                // passes 10.
                if (actualValue >= valueToValidateTo)
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeLess") + " " + validation.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            // Validate Operator.IsGreater
            if (validation.Operator.ToLower() == ValidationOperator.greaterthan.ToString())
            {
                // Strict: with rule 10, answer 10 fails here and passes greaterthanorequalto.
                if (actualValue <= valueToValidateTo)
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeGreater") + " " + validation.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            // Validate Operator.IsLessOrEqual
            if (validation.Operator.ToLower() == ValidationOperator.lessthanorequalto.ToString())
            {
                if (actualValue > valueToValidateTo)
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeLessOrEqual") + " " + validation.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            // Validate Operator.IsGreaterOrEqual
            if (validation.Operator.ToLower() == ValidationOperator.greaterthanorequalto.ToString())
            {
                // greaterthanorequalto fails only below the rule value: with rule 10, answers 10
                // and 11 pass and 9 fails.
                if (actualValue < valueToValidateTo)
                {
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeGreaterOrEqual") + " " + validation.Value;
                }
                else
                {
                    return string.Empty;
                }
            }

            // Validate Operator.IsBetween
            if (validation.Operator.ToLower() == ValidationOperator.between.ToString())
            {
                Int32 intLower;
                Int32 intHigher;
                try
                {
                    // Uses the shared separator from CommonStatic, as the decimal validators do.
                    string[] valuesList = validation.Value.Split(CommonStatic.ValidatorMultiValueSeparator);
                    // Split always returns at least one element, so a rule without the separator
                    // gives one part and lands here; a third or later part is ignored.
                    if (valuesList.Length < 2)
                    {
                        return srm.GetResource("errorValidationImproper") + " " + srm.GetResource("mustContainTwoNumbersInt");
                    }

                    // Non-numeric bounds throw here and are caught below; a null rule value throws
                    // at the Split call and is caught the same way.
                    intLower = Convert.ToInt32(valuesList[0]);
                    intHigher = Convert.ToInt32(valuesList[1]);
                }
                catch (Exception ex)
                {
                    return srm.GetResource("errorCouldNotConvert") + " " + ValidationType.ToString() + " " + srm.GetResource("toLowerAndUpper") + " " + srm.GetResource("exception") + ": " + ex.ToString();
                }

                // Bounds are exclusive: with bounds 1 and 5, answers 2 to 4 pass while 1 and 5
                // fail; if the upper bound is not at least two above the lower, no integer passes.
                if (actualValue <= intLower || actualValue >= intHigher)
                {
                    // The bounds shown are the parsed integers, so a rule bound written "01"
                    // appears as 1.
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeBetween") + " " + intLower.ToString() + " " + srm.GetResource("and") + " " + intHigher.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
            
            // Reached for any operator text that none of the checks above matched after
            // lower-casing.
            return srm.GetResource("validationOperatorNotFound") ?? "";
        }
    }
}
