/*
 * Checks a double-precision survey answer against one rule and returns an empty string on success
 * or a resource message on failure. Validate confirms the rule type, converts the single rule
 * value up front for operators that use one, and rejects an empty answer. It then either only
 * tests parsing (isdouble), or converts the answer and applies one comparison operator; between
 * instead reads two bounds from the rule value. Operators not handled here return the not-found
 * message.
 */
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;
using System;

namespace MILEFEN.Survey.Services
{
    class DoubleValidator : ValidatorBase, IValidator
    {
        public DoubleValidator(ISurveyResourceManager surveyResourceManager) : base(surveyResourceManager)
        {
        }

        public new static ValidationType ValidationType { get { return ValidationType.Double; } }

        /// <summary>
        /// The rule type is compared case-insensitively, so "double" and "Double" both match; a
        /// mismatch throws instead of returning text.
        /// </summary>
        public override string Validate(Property property, Validation validation)
        {
            // Validate validation.Type is even Type we are
            if (validation.Type.ToLower() != ValidationType.ToString().ToLower())
            {
                throw new Exception(srm.GetResource("typeOfValidation") + " " + ValidationType.ToString() + ".");
            }

            // Try to get value to validate
            Double actualValue = 0;
            // IsBetween and IsDouble need no single rule value; for every other operator the rule
            // value must convert to a double, and a null converts to 0.
            Double valueToValidateTo = validation.Operator.ToLower() != ValidationOperator.between.ToString() && validation.Operator.ToLower() != ValidationOperator.isdouble.ToString() ? Convert.ToDouble(validation.Value) : 0;

            // Check in property has value
            if (string.IsNullOrEmpty(property.Value))
            {
                // Reached only after the rule value converted, so a rule value like "abc" throws
                // FormatException out of Validate even for an empty answer.
                return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustHaveValue");
            }

            // Handle Operator.IsDouble
            if (validation.Operator.ToLower() == ValidationOperator.isdouble.ToString())
            {
                Double testVal = 0;
                if (!Double.TryParse(property.Value, out testVal))
                {
                    return "\"" + property.Value + "\" " + srm.GetResource("couldNotBeConverted") + " " + srm.GetResource("toDouble");
                }
                else
                {
                    return string.Empty;
                }
            }

            // Test we CAN convert the property value using our test type
            try
            {
                actualValue = Convert.ToDouble(property.Value);
            }
            catch (Exception ex)
            {
                // The returned message embeds ex.ToString(), which includes the exception type and
                // stack trace, not only its message.
                return srm.GetResource("errorCouldNotConvertTo") + " " + ValidationType.ToString() + ". " + srm.GetResource("exception") + ": " + ex.ToString();
            }

            // Validate Operator.IsEqual
            if (validation.Operator.ToLower() == ValidationOperator.equal.ToString())
            {
                // Exact floating-point equality: rule "0.3" equals answer "0.3" since both parse
                // the same way, but no tolerance is applied.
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
                // Written as a negation, the check also fails a NaN answer, since every ordered
                // comparison with NaN is false.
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
                if (!(actualValue > valueToValidateTo))
                {
                    // greaterthan is strict: with rule 10, answer 10 fails here and passes
                    // greaterthanorequalto.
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
                Double doubleLower = 0;
                Double doubleHigher = 0;
                try
                {
                    // IsBetween splits on the shared separator, as the int and date validators do.
                    if (validation.Value.Contains(CommonStatic.ValidatorMultiValueSeparator.ToString()))
                    {
                        string[] valuesList = validation.Value.Split(CommonStatic.ValidatorMultiValueSeparator);
                        // Exactly two parts are required, so a rule with a third part is rejected
                        // rather than truncated.
                        if (valuesList.Length == 2)
                        {
                            doubleLower = Convert.ToDouble(valuesList[0]);
                            doubleHigher = Convert.ToDouble(valuesList[1]);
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
                    // Catches an unconvertible bound and the NullReferenceException from a null
                    // rule value, whose Contains call runs inside this try.
                    return srm.GetResource("errorCouldNotConvert") + " " + ValidationType.ToString() + " " + srm.GetResource("toLowerAndUpper") + ". " + srm.GetResource("exception") + ": " + ex.ToString();
                }

                // Both bounds are exclusive: with bounds 1 and 5, answers 1 and 5 fail and 3
                // passes; bounds given in the wrong order make every answer fail.
                if (!(actualValue > doubleLower) || !(actualValue < doubleHigher))
                {
                    // The bounds are printed through Double.ToString, so they may be formatted
                    // differently from the rule text.
                    return (property.Label ?? property.Name) + " - " + property.Value + " " + srm.GetResource("mustBeBetween") + " " + doubleLower.ToString() + " " + srm.GetResource("and") + " " + doubleHigher.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }

            // Also reached when the rule's operator text matches none of the lower-cased enum
            // names checked above.
            return srm.GetResource("validationOperatorNotFound") ?? "";
        }
    }
}
