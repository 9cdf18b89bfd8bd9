/*
 * Hot spot and numeric question types. A hot spot question holds an image and the rectangles that
 * count as correct, each given by top-left and bottom-right points; a numeric question holds a min
 * and max correct value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Converters;
using DojoPolling.Enums;
using DojoPolling.Models.Responses;
using DojoPolling;

namespace DojoPolling.Models.Questions
{
    public class ShapeModel
    {
        public PointModel topLeft;
        public PointModel bottomRight;
    }

    public class HotSpotQuestion : BaseQuestion
    {
        public string imageUrl;
        public List<ShapeModel> correctAnswerRectangles;

        public HotSpotQuestion() : base()
        {
            this.type = PollingQuestionType.HOT_SPOT;
        }
    }

    public class NumericCorrectValue
    {
        public double min;
        public double max;
    }

    public class NumericQuestion : BaseQuestion
    {
        /// <summary>
        /// Null unless the JSON supplies it; no default is created.
        /// </summary>
        public NumericCorrectValue correctValue;

        public NumericQuestion() : base()
        {
            this.type = PollingQuestionType.NUMERIC;
        }
    }
}
