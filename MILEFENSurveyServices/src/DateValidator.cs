/*
 * Checks a date/time survey answer against one rule, returning an empty string on success or a
 * resource message on failure. Validate rejects null inputs and empty answers, parses the answer,
 * then treats notnullorempty as satisfied by any parsable date. The comparison operators need a
 * rule value, from which FirstDate and SecondDate read the first and second separator-delimited
 * parts. All comparisons are strict, so a date equal to a bound fails.
 */
using System;
using MILEFEN.Survey.Common;
using MILEFEN.Survey.Common.Interfaces;
using MILEFEN.Survey.Common.Models;

namespace MILEFEN.Survey.Services
{
    public class DateValidator : ValidatorBase
    {
        public new static ValidationType ValidationType { get { return ValidationType.datetime; } }

        public DateValidator(ISurveyResourceManager surveyResourceManager) : base(surveyResourceManager)
        {
        }

        public override string Validate(Property property, Validation validation)
        {
            // Null inputs are reported as text instead of being dereferenced.
            if (property == null)
            {
                return srm.GetResource("invalidproperty");
            }

            if (validation == null)
            {
                return srm.GetResource("invalidvalidation");
            }

            if (!string.Equals(validation.Type, ValidationType.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception($"{srm.GetResource("typeOfValidation")} {ValidationType}");
            }

            // mandatory value
            if (string.IsNullOrWhiteSpace(property.Value))
            {
                return srm.GetResource("mustHaveValue") ?? "";
            }

            // Test we CAN convert the property value using our test type
            if (!DateTime.TryParse(property.Value, out DateTime actualValue))
                return srm.GetResource("invalidDate");

            if (string.Equals(validation.Operator, ValidationOperator.notnullorempty.ToString(), StringComparison.InvariantCultureIgnoreCase))
                return string.Empty;

            if (string.IsNullOrWhiteSpace(validation.Value))
            {
                return srm.GetResource("invalidvalidation");
            }

            if (string.Equals(validation.Operator, ValidationOperator.greaterthan.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                DateTime testDateTime = FirstDate(validation.Value);
                // default(DateTime) doubles as the "could not parse" signal, so a rule date equal
                // to DateTime.MinValue is also rejected as invalid.
                if (testDateTime == default(DateTime))
                {
                    return srm.GetResource("invalidvalidation");
                }

                if (actualValue <= testDateTime)
                {
                    return $"{property.Label ?? property.Name} - {actualValue} {srm.GetResource("mustBeGreater")} {testDateTime}";
                }
                else
                {
                    return string.Empty;
                }
            }

            if (string.Equals(validation.Operator, ValidationOperator.lessthan.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                DateTime testDateTime = FirstDate(validation.Value);
                if (testDateTime == default(DateTime))
                {
                    return srm.GetResource("invalidvalidation");
                }

                if (actualValue >= testDateTime)
                {
                    return $"{property.Label ?? property.Name} - {actualValue} {srm.GetResource("mustBeLess")} {testDateTime}";
                }
                else
                {
                    return string.Empty;
                }
            }

            if (string.Equals(validation.Operator, ValidationOperator.between.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                DateTime testGreaterThanDateTime = FirstDate(validation.Value);
                if (testGreaterThanDateTime == default(DateTime))
                {
                    return srm.GetResource("invalidvalidation");
                }

                DateTime testLessThanDateTime = SecondDate(validation.Value);
                if (testLessThanDateTime == default(DateTime))
                {
                    return srm.GetResource("invalidvalidation");
                }

                // Both bounds are exclusive: an answer equal to the first or the second date
                // fails, and if the first date is not earlier than the second every answer fails.
                if (actualValue <= testGreaterThanDateTime || actualValue >= testLessThanDateTime)
                {
                    return $"{property.Label ?? property.Name} - {actualValue} {srm.GetResource("mustBeBetween")} {testGreaterThanDateTime} {srm.GetResource("and")} {testLessThanDateTime}";
                }
                else
                {
                    return string.Empty;
                }
            }

            return srm.GetResource("validationOperatorNotFound");
        }

        /// <summary>
        /// Split always returns at least one element, so index 0 is always present; with no
        /// separator the whole rule value is parsed, and with several parts only the first is used,
        /// so greaterthan and lessthan also accept a multi-part rule.
        /// </summary>
        private DateTime FirstDate(string value)
        {
            if (DateTime.TryParse(value.Split(CommonStatic.ValidatorMultiValueSeparator)[0], out DateTime result))
                return result;
            return default(DateTime);
        }

        private DateTime SecondDate(string value)
        {
            // A rule value with no separator has no second element and gives default.
            var values = value.Split(CommonStatic.ValidatorMultiValueSeparator);
            if (values.Length > 1 && DateTime.TryParse(values[1], out DateTime result))
                return result;
            return default(DateTime);
        }
    }
}
