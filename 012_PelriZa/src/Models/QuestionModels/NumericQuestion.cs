/*
 * Numeric question whose correct answer is a min–max range held in NumericCorrectValue. The JSON
 * keys minimumValue and maximumValue fill that range through private setters, creating it on
 * demand. adjustCorrectValues then turns it into an ordered, complete range or removes it.
 */
using System;
using Newtonsoft.Json;

namespace PelriZa.Models.QuestionModels
{
    public class NumericQuestion : BaseQuestion
    {
        public NumericCorrectValue correctValue = null;

        [JsonIgnore]
        public override bool hasCorrect { get { return null != this.correctValue && this.correctValue.min != null; } }

        /// <summary>
        /// Examples: min 10 and max 2 are swapped to min 2 and max 10; min 5 with no max becomes 5
        /// to 5; a missing min drops the whole range even when max is set.
        /// </summary>
        public void adjustCorrectValues()
        {
            if (this.correctValue != null)
            {
                if (this.correctValue.max != null && this.correctValue.min != null)
                {
                    if (this.correctValue.min > this.correctValue.max)
                    {
                        Double? temp = this.correctValue.min;
                        this.correctValue.min = this.correctValue.max;
                        this.correctValue.max = temp;
                    }
                }
                else if (this.correctValue.min == null)
                { // No good - remove it
                    this.correctValue = null;
                }
                else
                {
                    // Min is set, Max is not.  Set them equal.
                    this.correctValue.max = this.correctValue.min;
                }
            }   
        }

        [JsonIgnore]
        public Double? minimumValue { get { return correctValue == null ? null : correctValue.min; } }

        [JsonProperty("minimumValue")]
        Double? minimumValueSetter
        {
            set
            {
                if (correctValue == null)
                    correctValue = new NumericCorrectValue();

                correctValue.min = value;
            }
        }

        [JsonIgnore]
        public Double? maximumValue { get { return correctValue == null ? null : correctValue.max; } }

        [JsonProperty("maximumValue")]
        Double? maximumValueSetter
        {
            set
            {
                if (correctValue == null)
                    correctValue = new NumericCorrectValue();

                correctValue.max = value;
            }
        }
    }

    public class NumericCorrectValue
    {
        public Double? min = null;
        public Double? max = null;
    }
}
