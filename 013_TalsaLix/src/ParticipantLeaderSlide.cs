/*
 * Shows participant scores from PollingSession.ScoreBoard in a table made of two side-by-side
 * halves, with 20 entries per page split into two columns of 10. CreateSlide inserts the slide,
 * builds the table with AddTable and header labels, tags the slide type and returns it through
 * LoadSlide without filling it. RefreshResults finds the table by name, writes score and name
 * pairs for the current page and blanks unused cells. NextPage and PreviousPage move the page and
 * refresh, and pages outside the range wrap around.
 */
using NLog;
using System;
using ValvoTia.Session;

namespace TalsaLix
{
    class ParticipantLeaderSlide : LeaderSlide
    {
        public override string SlideTypeText
        {
            get
            {
                return "Participant Leaderboard";
            }
        }

        public override string SlideTypeIcon
        {
            get
            {
                return "\uF6A5";
            }
        }

        public override int PageCount
        {
            get
            {
                // Rounds up: 45 entries give ceil(2.25) = 3 pages.
                return (int) Math.Ceiling( PollingSession.ScoreBoard.Count / (float) PAGE_SIZE);
            }
        }

        /// <summary>
        /// Zero-based page index; it may briefly go negative or past the end, and RefreshResults
        /// brings it back into range.
        /// </summary>
        public int currentPage = 0;

        public const int PAGE_SIZE = 20;

        public override int CurrentPage
        {
            get
            {
                // Shown 1-based, so index 0 is page 1.
                return currentPage + 1;
            }
        }

        public override void NextPage()
        {
            // Going past the last page makes RefreshResults wrap back to the first.
            currentPage++;
            RefreshResults();
        }

        public override void PreviousPage()
        {
            // From the first page, this makes currentPage -1, which RefreshResults turns into the
            // last page.
            currentPage--;
            RefreshResults();
        }

        public static ParticipantLeaderSlide CreateSlide()
        {
            var presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                // The text layout gives a title in shape 1, which is renamed and retitled, and a
                // body placeholder in shape 2, which is deleted.
                var slide = GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutText);


                var titleShape = slide.Shapes[1];
                titleShape.Name = TITLE_SHAPE;
                titleShape.TextFrame.TextRange.Text = Translations.ParticipantLeaderBoard;

                titleShape = slide.Shapes[2];
                if (titleShape != null) titleShape.Delete(); 

                // Ten data rows per half; with two score/name column pairs, the table holds
                // PAGE_SIZE entries.
                const int rows = 10;

                // Each score column takes a sixth of the width and each name column a third,
                // adding up to the full width.
                var columnWidths = new []{ 1.0f/6.0f, 2.0f/6.0f, 1.0f/6.0f, 2.0f/6.0f };

                var table = AddTable(slide, rows, columnWidths);
                SetTableHeaders(table);

                // The tag lets LoadSlide restore the slide type later.
                slide.Tags.Add(SLIDE_TYPE_TAG, Utilities.Extensions.SaveValue(Slides.TPSlideType.ParticipantLeaderboardSlide));

                return LoadSlide(slide);
            }
            return null;
        }

        public static ParticipantLeaderSlide LoadSlide(Microsoft.Office.Interop.PowerPoint.Slide slide)
        {
            if (slide != null)
            {
                var leaderSlide = new ParticipantLeaderSlide();
                // A missing or unparsable tag leaves _slideType at the enum default.
                Enum.TryParse<Slides.TPSlideType>(slide.Tags[SLIDE_TYPE_TAG], out leaderSlide._slideType);
                leaderSlide._slide = slide;

                return leaderSlide;
            }
            return null;
        }

        private static void SetTableHeaders(Microsoft.Office.Interop.PowerPoint.Table table)
        {
            // The header labels repeat for both halves: columns 1 and 2, then 3 and 4.
            table.Cell(1, 1).Shape.TextFrame.TextRange.Text = Translations.Score;
            table.Cell(1, 2).Shape.TextFrame.TextRange.Text = Translations.Participant;
            table.Cell(1, 3).Shape.TextFrame.TextRange.Text = Translations.Score;
            table.Cell(1, 4).Shape.TextFrame.TextRange.Text = Translations.Participant;
        }

        internal void RefreshResults()
        {
            var tableShape = FindShape(TABLE_SHAPE);
            // Nothing is filled if the table shape is no longer on the slide.
            if (tableShape == null) return;
            Microsoft.Office.Interop.PowerPoint.Table table  = tableShape.Table;
            var scoreboard = PollingSession.ScoreBoard;

            if (currentPage < 0)
            {
                // A negative page selects the last page: 45 entries give floor(44/20) = 2; an
                // empty scoreboard gives 0.
                currentPage = Math.Max(0, (int)Math.Floor((double)(scoreboard.Count-1) / PAGE_SIZE));
            }
            // Counts the entries left from this page on: 45 - 40 = 5; past the end the page wraps
            // to 0, and the count is capped at PAGE_SIZE.
            int maxShapeCount = scoreboard.Count - (currentPage * PAGE_SIZE);

            if (maxShapeCount < 1)
            {
                currentPage = 0;
                maxShapeCount = scoreboard.Count - (currentPage * PAGE_SIZE);
            }

            if (maxShapeCount > PAGE_SIZE) maxShapeCount = PAGE_SIZE;

            for (int i = 0; i < maxShapeCount; i++)
            {
                int realIndex = i + (currentPage * PAGE_SIZE);
                string theScore = scoreboard[realIndex].Score.ToString();
                string theParticipant = scoreboard[realIndex].DisplayNameOrClicker;
                // A 30-character name is cut to its first 20 characters plus "...".
                if (theParticipant.Length > 24)
                {
                    theParticipant = theParticipant.Substring(0, PAGE_SIZE) + "...";
                }

                // Entry i goes to row i % 10 + 2, below header row 1, and to the column pair that
                // starts at floor(i / 10) * 2 + 1, so entry 13 lands in row 5, columns 3 and 4.
                int theindex = i % 10 + 2;
                int theoffset = (int) Math.Floor((double)i / 10) * 2 +1;

                table.Cell(theindex, theoffset).Shape.TextFrame.TextRange.Text = theScore;
                table.Cell(theindex, theoffset + 1).Shape.TextFrame.TextRange.Text = theParticipant;
            }

            // Clears leftover cells so that a shorter page shows no names from the previous page.
            for (int j = maxShapeCount; j < PAGE_SIZE; j++)
            {
                int theindex = j % 10 + 2;
                int theoffset = (int)Math.Floor((double)j / 10) * 2 + 1;

                table.Cell(theindex, theoffset).Shape.TextFrame.TextRange.Text = "";
                table.Cell(theindex, theoffset + 1).Shape.TextFrame.TextRange.Text = "";

            }

        }

        internal override bool HandleNextSlide()
        {
            // Each advance onto this slide starts at the first page, refreshes, and returns true
            // before the delayed screenshot call runs.
            currentPage = 0;

            RefreshResults();

            // Delay to allow animations to run
            System.Threading.Tasks.Task.Delay(500).ContinueWith(t =>
            {
                // Clear animation thing
                ControlModule.ShowSlideScreenShot(true);
            });
            return true;
        }

        /// <summary>
        /// Selection changes need no handling on this slide.
        /// </summary>
        public override void HandleWindowSelectionChange(Microsoft.Office.Interop.PowerPoint.Selection sel)
        {
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
        }
    }
}
