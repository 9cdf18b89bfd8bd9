/*
 * Numeric-response question with an acceptable value, an optional min/max range and a value type
 * that starts as NoValue.
 */
namespace ValvoTia.ZenriVex.Models
{
    public class TWNumericResponseQuestionModel : TWQuestionModel
    {
        public double? acceptablevalue;
        public TTValueType? numericvaluetype = TTValueType.NoValue;
        public double? minvalue;
        public double? maxvalue;
    }
}
