using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.TWCharts;
using ValvoTia.ZenriVex.Models;

namespace TalsaLix.SlideObjects.RankingTables
{
    /// <summary>
    /// The ranked list of responses beside the chart of a short-answer, numeric or word-cloud
    /// slide: one paragraph per response of the page shown, "rank. response (count)".
    /// </summary>
    internal class RankingTable : TWSlideObject
    {
        public const string shapeName = "TPResults";

        private RankingTable(PollingSlide slide, Shape shape)
        {
            parent = slide;
            myShape = shape;
        }

        /// <summary>
        /// Adds the table on the left half of the slide, below the question. No options are used.
        /// </summary>
        public static RankingTable Create(PollingSlide slide, object options)
        {
            TWSlideObject.Delete(slide, shapeName);
            RankingTable table = new RankingTable(slide, InsertShape(slide));
            table.SetAnimations();
            return table;
        }

        public static RankingTable Load(PollingSlide slide)
        {
            Shape shape = slide.FindShape(shapeName);
            return shape == null ? null : new RankingTable(slide, shape);
        }

        private static Shape InsertShape(PollingSlide slide)
        {
            float width = slide.PPSlide.Master.Width / 2 - 30f;
            Shape shape = slide.PPSlide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 20f, TWChart.DEFAULT_CHART_TOP,
                width, slide.PPSlide.Master.Height * 0.75f - 20f);
            shape.Name = shapeName;
            shape.TextFrame.WordWrap = MsoTriState.msoTrue;
            shape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            return shape;
        }

        /// <summary>
        /// True when the table has effects of its own in the sequence.
        /// </summary>
        public bool IsAnimated
        {
            get { return FindEffectForShape(MsoTriState.msoFalse, false) != null || FindEffectForShape(MsoTriState.msoTrue, false) != null; }
        }

        public void ShowResults(TWResults results)
        {
            StringBuilder text = new StringBuilder();
            foreach (TWResults.TWResult result in results.results)
            {
                if (text.Length > 0)
                {
                    text.Append("\r");
                }
                text.Append(result.bullet).Append(". ").Append(result.name).Append(" (").Append(result.count).Append(")");
            }
            myShape.TextFrame.TextRange.Text = text.ToString();
        }

        public void Clear()
        {
            myShape.TextFrame.TextRange.Text = string.Empty;
        }

        /// <summary>
        /// Replaces the shape by a new one at the same place.
        /// </summary>
        public void Recreate()
        {
            Shape oldShape = myShape;
            oldShape.Name = "OldResultsShape";
            myShape = InsertShape((PollingSlide)parent);
            myShape.Left = oldShape.Left;
            myShape.Top = oldShape.Top;
            myShape.Width = oldShape.Width;
            myShape.Height = oldShape.Height;
            myShape.TextFrame.TextRange.Text = oldShape.TextFrame.TextRange.Text;
            ClearAnimations(parent.PPSlide, oldShape);
            oldShape.Delete();
            SetAnimations();
        }
    }
}
