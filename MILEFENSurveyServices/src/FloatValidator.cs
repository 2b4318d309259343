/*
 * Checks a single-precision survey answer against one rule, returning an empty string when it
 * passes or a resource message when it fails. Validate verifies the rule type, converts the rule
 * value to float for operators that take one, and rejects an empty answer. It then either only
 * tests parsing (isfloat), or converts the answer and applies one of six comparisons or the
 * two-bound between check. Unhandled operators get the not-found message.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using System;

namespace MILEFEN.Survey.Services
{
    class FloatValidator : ValidatorBase, IValidator
    {
        public FloatValidator(ISurveyResourceManager surveyResourceManager) : base(surveyResourceManager)
        {
        }

        public new static ValidationType ValidationType { get { return ValidationType.Float; } }

        /// <summary>
        /// A rule type that is not "Float", ignoring case, throws rather than returning text.
        /// </summary>
        public override string Validate(Property property, Validation validation)
        {
            // Validate validation.Type is even Type we are
            if (validation.Type.ToLower() != ValidationType.ToString().ToLower())
            {
                throw new Exception(srm.GetResource("typeOfValidation") + " " + ValidationType.ToString() + ".");
            }

            // Try to get value to validate
            Single actualValue = 0;
            // IsBetween and IsFloat need no single rule value; any other operator needs a rule
            // value that converts to a float.
            Single valueToValidateTo = validation.Operator.ToLower() != ValidationOperator.between.ToString() && validation.Operator.ToLower() != ValidationOperator.isfloat.ToString() ? Convert.ToSingle(validation.Value) : 0;

            // Check in property has value
            if (string.IsNullOrEmpty(property.Value))
            {
                // Because the rule value is converted first, a rule value that is not a number
                // throws FormatException out of Validate before this empty-answer check runs.
                return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustHaveValue");
            }

            // Handle Operator.IsFloat
            if (validation.Operator.ToLower() == ValidationOperator.isfloat.ToString())
            {
                Single testVal = 0;
                // Single.TryParse and Convert.ToSingle read the text with the current culture, so
                // the decimal separator accepted depends on regional settings.
                if (!Single.TryParse(property.Value, out testVal))
                {
                    return "\"" + property.Value + "\" " + srm.GetResource("couldNotBeConverted") + " " + srm.GetResource("toSingle");
                }
                else
                {
                    return string.Empty;
                }
            }

            // Test we CAN convert the property value using our test type
            try
            {
                // Both sides are floats, so digits beyond float precision are lost: answers
                // "0.1000000001" and "0.1" convert to the same value and compare equal.
                actualValue = Convert.ToSingle(property.Value);
            }
            catch (Exception ex)
            {
                // The message carries ex.ToString(), the exception type, message and stack trace.
                return srm.GetResource("errorCouldNotConvertTo") + " " + ValidationType.ToString() + ". " + srm.GetResource("exception") + ": " + ex.ToString();
            }

            // Validate Operator.IsEqual
            if (validation.Operator.ToLower() == ValidationOperator.equal.ToString())
            {
                // No tolerance is used: equality holds only when both texts convert to the same
                // float.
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
                // As a negation, this also fails a NaN answer, because every ordered comparison
                // with NaN is false.
                if (!(actualValue < valueToValidateTo))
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
                // Strict: with rule 10, answer 10 fails greaterthan but passes
                // greaterthanorequalto.
                if (!(actualValue > valueToValidateTo))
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
                if (!(actualValue <= valueToValidateTo))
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
                if (!(actualValue >= valueToValidateTo))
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
                Single floatLower = 0;
                Single floatHigher = 0;
                try
                {
                    // The bounds are split on the shared separator.
                    if (validation.Value.Contains(CommonStatic.ValidatorMultiValueSeparator.ToString()))
                    {
                        string[] valuesList = validation.Value.Split(CommonStatic.ValidatorMultiValueSeparator);
                        if (valuesList.Length == 2)
                        {
                            floatLower = Convert.ToSingle(valuesList[0]);
                            floatHigher = Convert.ToSingle(valuesList[1]);
                        }
                        else
                        {
                            return srm.GetResource("errorValidationImproper") + " " + srm.GetResource("mustContainTwoNumbersDecimal");
                        }
                    }
                    else
                    {
                        return srm.GetResource("errorValidationImproper") + " " + srm.GetResource("mustContainSemicolonBounds");
                    }
                }
                catch (Exception ex)
                {
                    // Also catches the NullReferenceException from a null rule value, since the
                    // Contains call runs inside the try.
                    return srm.GetResource("errorCouldNotConvert") + " " + ValidationType.ToString() + " " + srm.GetResource("toLowerAndUpper") + ". " + srm.GetResource("exception") + ": " + ex.ToString();
                }

                // Bounds are exclusive and not reordered: with bounds 1 and 5, answers 1 and 5
                // fail and 2.5 passes; bounds 5 and 1 reject every answer.
                if (!(actualValue > floatLower) || !(actualValue < floatHigher))
                {
                    // The bounds are printed through Single.ToString, so they can be formatted
                    // differently from the rule text.
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeBetween") + " " + floatLower.ToString() + " " + srm.GetResource("and") + " " + floatHigher.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }

            // Operators are matched on the lower-cased rule text against enum names, so any other
            // text lands here.
            return srm.GetResource("validationOperatorNotFound") ?? "";
        }
    }
}
