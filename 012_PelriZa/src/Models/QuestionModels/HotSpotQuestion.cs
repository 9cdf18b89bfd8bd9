/*
 * Hotspot question whose correct answers are rectangles, each given by a top-left and a
 * bottom-right point. It counts as having a correct answer only when the list is non-null and
 * holds at least one rectangle.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;

namespace PelriZa.Models.QuestionModels
{
    public class HotSpotQuestion : BaseQuestion
    {
        public List<CorrectAnswerRectangles> correctAnswerRectangles;

        [JsonIgnore]
        public override bool hasCorrect { get => correctAnswerRectangles != null && correctAnswerRectangles.Count > 0; }
    }

    public class CorrectAnswerRectangles
    {
        public HotSpotPoint topLeft;
        public HotSpotPoint bottomRight;
    }

    /// <summary>
    /// convenience class from converting Point <-> HotSpotPoint for easier use. Has no target equality.
    /// </summary>
    public class HotSpotPoint
    {
        public float x;
        public float y;

        public HotSpotPoint() { }

        /// <summary>
        /// Copies X and Y from a System.Drawing.PointF as floats.
        /// </summary>
        public HotSpotPoint(PointF point)
        {
            this.x = point.X;
            this.y = point.Y;
        }
    }

}
