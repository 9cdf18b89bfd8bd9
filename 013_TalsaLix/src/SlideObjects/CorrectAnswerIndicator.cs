using System.Drawing;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PelvoZo;
using TalsaLix.Utilities;
using ValvoTia;

namespace TalsaLix.SlideObjects.CorrectAnswerIndicator
{
    /// <summary>
    /// Marks a correct answer of a multiple-choice slide, revealed after polling: shape "CAI_n"
    /// beside answer paragraph n (1-based). This base draws a rectangle around the answer; the
    /// indicator type (the user's setting when created) is kept in the shape's type tag.
    /// </summary>
    internal class CorrectAnswerIndicator : TWSlideObject
    {
        public const string IndicatorTypeTag = "Type";
        internal const string ShapePrefix = "CAI_";

        protected int answerIndex;

        protected CorrectAnswerIndicator(MultipleChoiceSlide slide, Shape shape, int index)
        {
            parent = slide;
            myShape = shape;
            answerIndex = index;
        }

        private static string ShapeName(int index)
        {
            return ShapePrefix + (index + 1);
        }

        public static bool HasIndicators(MultipleChoiceSlide slide)
        {
            return slide.FindShapes(ShapePrefix).Count > 0;
        }

        public static CorrectAnswerIndicator Load(MultipleChoiceSlide slide, Shape shape)
        {
            int.TryParse(shape.Name.Substring(ShapePrefix.Length), out int number);
            if (shape.Tags[IndicatorTypeTag] == ((int)CAIType.CHECKMARK).ToString())
            {
                return new CheckmarkIndicator(slide, shape, number - 1);
            }
            return new CorrectAnswerIndicator(slide, shape, number - 1);
        }

        /// <summary>
        /// Adds the indicator of the answer (0-based index), of the type the user has chosen.
        /// </summary>
        public static void Create(MultipleChoiceSlide slide, int index)
        {
            Delete(slide, index);
            Shape answers = slide.FindShape(PollingSlide.ANSWERS_SHAPE);
            if (answers == null || answers.TextFrame.TextRange.Paragraphs(-1, -1).Count <= index)
            {
                return;
            }

            CAIType type = UserSettings.CorrectAnswerIndicator;
            CorrectAnswerIndicator indicator;
            if (type == CAIType.CHECKMARK)
            {
                Shape shape = slide.PPSlide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 24, 24);
                shape.TextFrame.TextRange.Text = "\u2714";
                shape.TextFrame.TextRange.Font.Color.RGB = PPConvenience.FixColor(Color.Green.ToArgb());
                indicator = new CheckmarkIndicator(slide, shape, index);
            }
            else
            {
                Shape shape = slide.PPSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, 24, 24);
                shape.Fill.Visible = MsoTriState.msoFalse;
                shape.Line.ForeColor.RGB = PPConvenience.FixColor(Color.Green.ToArgb());
                shape.Line.Weight = 3f;
                indicator = new CorrectAnswerIndicator(slide, shape, index);
            }
            indicator.myShape.Name = ShapeName(index);
            indicator.myShape.Tags.Add(IndicatorTypeTag, ((int)type).ToString());
            indicator.Place(answers, answers.TextFrame.TextRange.Paragraphs(index + 1));
            indicator.SetAnimations();
        }

        public static void Delete(MultipleChoiceSlide slide, int index)
        {
            TWSlideObject.Delete(slide, ShapeName(index));
        }

        /// <summary>
        /// Moves the answer's indicator, if it has one, back beside its answer.
        /// </summary>
        public static void RePosition(MultipleChoiceSlide slide, int index)
        {
            Shape shape = slide.FindShape(ShapeName(index));
            Shape answers = slide.FindShape(PollingSlide.ANSWERS_SHAPE);
            if (shape == null || answers == null || answers.TextFrame.TextRange.Paragraphs(-1, -1).Count <= index)
            {
                return;
            }
            Load(slide, shape).Place(answers, answers.TextFrame.TextRange.Paragraphs(index + 1));
        }

        /// <summary>
        /// Removes indicators of older versions: "CAI" shapes not named "CAI_" and a number.
        /// </summary>
        public static void RemoveLegacy(MultipleChoiceSlide slide)
        {
            foreach (Shape shape in slide.FindShapes("CAI"))
            {
                if (!shape.Name.StartsWith(ShapePrefix) || !int.TryParse(shape.Name.Substring(ShapePrefix.Length), out int number))
                {
                    TWSlideObject.ClearAnimations(slide.PPSlide, shape);
                    shape.Delete();
                }
            }
        }

        /// <summary>
        /// Frames the answer's paragraph.
        /// </summary>
        protected virtual void Place(Shape answers, TextRange paragraph)
        {
            myShape.Left = answers.Left;
            myShape.Top = paragraph.BoundTop;
            myShape.Width = answers.Width;
            myShape.Height = paragraph.BoundHeight;
        }
    }

    /// <summary>
    /// A check mark left of the answer, or where the user saved it relative to the answer.
    /// </summary>
    internal class CheckmarkIndicator : CorrectAnswerIndicator
    {
        internal CheckmarkIndicator(MultipleChoiceSlide slide, Shape shape, int index) : base(slide, shape, index)
        {
        }

        protected override void Place(Shape answers, TextRange paragraph)
        {
            Slide slide = parent.PPSlide;
            var saved = UserSettings.GetCustomSizePosition(ShapePrefix);
            if (saved != null)
            {
                myShape.Left = answers.Left + slide.Master.Width * saved.left;
                myShape.Top = paragraph.BoundTop + slide.Master.Height * saved.top;
                myShape.Width = slide.Master.Width * saved.width;
                myShape.Height = slide.Master.Height * saved.height;
            }
            else
            {
                myShape.Width = paragraph.BoundHeight;
                myShape.Height = paragraph.BoundHeight;
                myShape.Left = answers.Left - myShape.Width;
                myShape.Top = paragraph.BoundTop;
            }
        }

        /// <summary>
        /// The check mark's place relative to its answer, saved for every check mark ("CAI_").
        /// </summary>
        public UserSettings.SizePosition GetSizePosition()
        {
            Slide slide = parent.PPSlide;
            Shape answers = parent.FindShape(PollingSlide.ANSWERS_SHAPE);
            TextRange paragraph = answers.TextFrame.TextRange.Paragraphs(answerIndex + 1);
            return new UserSettings.SizePosition(ShapePrefix, (myShape.Left - answers.Left) / slide.Master.Width, (myShape.Top - paragraph.BoundTop) / slide.Master.Height,
                myShape.Width / slide.Master.Width, myShape.Height / slide.Master.Height);
        }
    }
}
