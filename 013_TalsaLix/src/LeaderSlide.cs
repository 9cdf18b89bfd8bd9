/*
 * Base for leaderboard slides. It declares the paging members that subclasses implement, a factory
 * that builds the right leaderboard slide from a slide type, and a helper that draws a bordered
 * results table sized to the slide. CreateSlide dispatches to the chosen subclass's own
 * CreateSlide. It then records the insertion through PostCreateSlide and moves to the new slide
 * with Goto. ParticipantLeaderSlide uses AddTable and later finds the table again by TABLE_SHAPE
 * to fill it.
 */
using NLog;
using PollingSources;
using System.Drawing;
using System.Windows.Media;
using ValvoTia.Session;
using BelviTroAddin.Utilities.Analytics;

namespace TalsaLix
{
    abstract class LeaderSlide : TWASlide
    {
        /// <summary>
        /// Shape names that subclasses give the title and the table, so FindShape can locate them
        /// after the slide is reloaded.
        /// </summary>
        internal const string TITLE_SHAPE = "TPLeaderBoardTitle";
        internal const string TABLE_SHAPE = "TPLeaderBoardTable";
        /// <summary>
        /// Default number of entries per page; subclasses read it for paging and layout.
        /// </summary>
        protected int pageSize = 5;

        protected LeaderSlide()
        {
        }

        public abstract void NextPage();

        public abstract void PreviousPage();

        /// <summary>
        /// CanTransitionResults is derived from this count.
        /// </summary>
        public abstract int PageCount { get; }

        /// <summary>
        /// ParticipantLeaderSlide reports this counting from 1.
        /// </summary>
        public abstract int CurrentPage { get; }

        /// <summary>
        /// Returns null for any slide type not listed here, and also when the chosen subclass's
        /// CreateSlide returns null, such as with no active presentation.
        /// </summary>
        public static TWASlide CreateSlide(TalsaLix.Slides.TPSlideType slideType)
        {
            LeaderSlide leaderSlide = null;
            switch (slideType)
            {
                case TalsaLix.Slides.TPSlideType.TeamMVPSlide:
                    leaderSlide = TeamMVPSlide.CreateSlide();
                    break;

                case TalsaLix.Slides.TPSlideType.ParticipantLeaderboardSlide:
                    leaderSlide = ParticipantLeaderSlide.CreateSlide();
                    break;

                case TalsaLix.Slides.TPSlideType.TeamLeaderboardSlide:
                    leaderSlide = TeamLeaderSlide.CreateSlide();
                    break;
                case TalsaLix.Slides.TPSlideType.DojoTeamLeaderboardSlide:
                    leaderSlide = DojoTeamLeaderSlide.CreateSlide();
                    break;
                case TalsaLix.Slides.TPSlideType.DojoParticipantLeaderboardSlide:
                    leaderSlide = DojoParticipantLeaderSlide.CreateSlide();
                    break;
                case TalsaLix.Slides.TPSlideType.DojoTeamMVPSlide:
                    leaderSlide = DojoTeamMVPSlide.CreateSlide();
                    break;
                default:
                    break;
            }
            // Analytics and navigation happen only for a slide that was actually created, and the
            // insertion is recorded before Goto.
            if (leaderSlide != null)
            {
                leaderSlide.PostCreateSlide();


            }
            if (leaderSlide != null)
            {
                leaderSlide.Goto();
            }
            return leaderSlide;
        }

        protected virtual void PostCreateSlide()
        {
            // Reports the insertion with this slide's SlideType; subclasses may override it.
            AnalyticsModule.SlideInserted(SlideType);
        }

        protected static Microsoft.Office.Interop.PowerPoint.Table AddTable(Microsoft.Office.Interop.PowerPoint.Slide slide, int rows, float[] columnWidths)
        {
            Microsoft.Office.Interop.PowerPoint.PageSetup pageSetup = ControlModule._activePresentation.ppPresentation.PageSetup;
            // Starts as a 1x1 table 30 pt from the left; the width, height and top are reset below
            // from the slide size and the row count.
            Microsoft.Office.Interop.PowerPoint.Shape shape = slide.Shapes.AddTable(1, 1, 30f, 100f, 33f, 75f);
            shape.Name = TABLE_SHAPE;

            Microsoft.Office.Interop.PowerPoint.Table table = shape.Table;

            shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;

            int rowHeight;
            // Larger slides get bigger text, using integer division: with 10 rows, font size 24
            // and row height 25 when the slide is at least 500 pt high, otherwise 18 and 20.
            if (pageSetup.SlideHeight >= 500.0)
            {
                table.Cell(1, 1).Shape.TextFrame.TextRange.Font.Size = 240 / rows;
                rowHeight = (250 / rows);
            }
            else
            {
                table.Cell(1, 1).Shape.TextFrame.TextRange.Font.Size = 180 / rows;
                rowHeight = (200 / rows);
            }
            // Formats the header cell with bold, foreground-colored, left-aligned text and a
            // placeholder dash.
            table.Cell(1, 1).Shape.TextFrame.TextRange.Font.Bold = Microsoft.Office.Core.MsoTriState.msoTrue;
            table.Cell(1, 1).Shape.TextFrame.TextRange.Font.Color.SchemeColor = Microsoft.Office.Interop.PowerPoint.PpColorSchemeIndex.ppForeground;
            table.Cell(1, 1).Shape.TextFrame.TextRange.Text = "-";
            table.TableDirection = Microsoft.Office.Interop.PowerPoint.PpDirection.ppDirectionLeftToRight;
            table.Cell(1, 1).Shape.TextFrame.TextRange.ParagraphFormat.Alignment = Microsoft.Office.Interop.PowerPoint.PpParagraphAlignment.ppAlignLeft;
            table.Cell(1, 1).Borders[Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderBottom].Weight = 1.0f;
            // Adds columns until there is one for each entry in columnWidths.
            while (table.Columns.Count < columnWidths.Length)
            {
                table.Columns.Add(-1);
            }
            table.Rows[1].Height = rowHeight;
            // The header row's borders are hidden here, and its bottom border weight is set to 2
            // at the end.
            table.Rows[1].Cells.Borders[Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderTop].Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            table.Rows[1].Cells.Borders[Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderLeft].Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            table.Rows[1].Cells.Borders[Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderBottom].Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            table.Rows[1].Cells.Borders[Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderRight].Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            int index = 0;
            // Adds the given number of data rows below the header, so the table ends with rows + 1
            // rows, each with foreground-colored borders.
            while (index < rows)
            {
                var row = table.Rows.Add(-1);

                row.Cells.Borders[ Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderTop].ForeColor.SchemeColor = Microsoft.Office.Interop.PowerPoint.PpColorSchemeIndex.ppForeground;
                row.Cells.Borders[ Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderLeft].ForeColor.SchemeColor = Microsoft.Office.Interop.PowerPoint.PpColorSchemeIndex.ppForeground;
                row.Cells.Borders[ Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderBottom].ForeColor.SchemeColor = Microsoft.Office.Interop.PowerPoint.PpColorSchemeIndex.ppForeground;
                row.Cells.Borders[ Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderRight].ForeColor.SchemeColor = Microsoft.Office.Interop.PowerPoint.PpColorSchemeIndex.ppForeground;
                row.Height = rowHeight;
                index++;
            }
            for (index = 0; index < columnWidths.Length; index++)
            {
                // Each fraction applies to the width between the 30 pt margins: on a 960 pt wide
                // slide, a 1/6 column is (960 - 60) / 6 = 150 pt.
                table.Columns[index + 1].Width = (pageSetup.SlideWidth - 60f) * columnWidths[index];
            }
            // Places the table so its bottom sits 20 pt above the slide's bottom edge.
            shape.Top = pageSetup.SlideHeight - shape.Height - 20f;
            table.Rows[1].Cells.Borders[Microsoft.Office.Interop.PowerPoint.PpBorderType.ppBorderBottom].Weight = 2.0f;
            return table;
        }

        public virtual bool CanTransitionResults
        {
            get
            {
                // Results can only be transitioned when there is more than one page.
                return this.PageCount > 1;
            }
        }

        protected static NLog.Logger logger = LogManager.GetCurrentClassLogger();
    }
}
