/*
 * Two paged leaderboard slides built on LeaderSlide: one lists team scores, the other each team's
 * top scorers. Each creates a text-layout slide with a renamed title and a table whose first row
 * holds headers and whose following rows hold one page. RefreshResults fills that page from the
 * session scoreboard and blanks unused rows. Paging moves a zero-based currentPage without bounds,
 * and RefreshResults wraps it: below zero goes to the last page, past the end back to the first.
 * HandleNextSlide resets to the first page and requests a screenshot after a short delay.
 */
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;
using ValvoTia;
using ValvoTia.Session;
using PelvoZo;
using BelviTroAddin.Utilities.Analytics;
using BelriDex;
using TalsaLix.Slides;
using TalsaLix.Utilities;

namespace TalsaLix
{
    internal class TeamLeaderSlide : LeaderSlide
    {
        public const int PAGE_SIZE = 5;

        /// <summary>
        /// Zero-based; may go negative or past the end until RefreshResults normalizes it.
        /// </summary>
        public int currentPage = 0;

        public override string SlideTypeText
        {
            get { return "Team Leaderboard"; }
        }

        public override string SlideTypeIcon
        {
            get { return "\uF5A2"; }
        }

        public override int PageCount
        {
            // Rounds up, e.g. 12 teams at 5 per page give 3 pages, and 0 teams give 0.
            get { return (int)Math.Ceiling(PollingSession.TeamScoreboard.Count / (float)PAGE_SIZE); }
        }

        public override int CurrentPage
        {
            // One-based for display.
            get { return currentPage + 1; }
        }
        public override void NextPage()
        {
            // No bounds check here; RefreshResults wraps an out-of-range page.
            ++currentPage;
            RefreshResults();
        }

        public override void PreviousPage()
        {
            --currentPage;
            RefreshResults();
        }

        public static TeamLeaderSlide CreateSlide()
        {
            Presentation presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                // Placeholder 2 is deleted, and the table gets PAGE_SIZE rows with columns taking
                // one third and two thirds of the width.
                Slide slide = TWASlide.GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);

                Shape titleShape = slide.Shapes[1];
                titleShape.Name = TITLE_SHAPE;
                titleShape.TextFrame.TextRange.Text = Translations.TeamLeaderBoard;
                titleShape = slide.Shapes[2];
                if (titleShape != null) { titleShape.Delete(); }
                float[] columnWidths = { 1.0f / 3, 1f - 1.0f / 3 };
                SetTableHeaders(AddTable(slide, PAGE_SIZE, columnWidths));
                slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.TeamLeaderboardSlide.SaveValue());
                return LoadSlide(slide);
            }
            return null;
        }
        public static TeamLeaderSlide LoadSlide(Slide slide)
        {
            // Returns null for a null slide; an unparsable type tag leaves _slideType at its
            // default. No question data is loaded.
            if (slide != null)
            {
                TeamLeaderSlide leaderSlide = new TeamLeaderSlide();
                Enum.TryParse(slide.Tags[SLIDE_TYPE_TAG], out leaderSlide._slideType);
                leaderSlide._slide = slide;
                return leaderSlide;
            }
            return null;
        }

        private static void SetTableHeaders(Table table)
        {
            // Row 1 is the header; data rows start at row 2.
            table.Cell(1, 1).Shape.TextFrame.TextRange.Text = Translations.Score;
            table.Cell(1, 2).Shape.TextFrame.TextRange.Text = Translations.Team;
        }

        internal void RefreshResults()
        {
            Shape shape = FindShape(TABLE_SHAPE);
            if (shape == null) { return; }

            Table table = shape.Table;
            System.Collections.Generic.IList<SessionTeam> teams = PollingSession.UpdatedTeamScoreBoard;
            // Wrap example with 12 teams: currentPage -1 becomes floor(11/5) = 2 and shows 2 rows.
            // currentPage 3 gives 12 - 15 < 1, so it resets to 0 and shows 5 rows. With no teams
            // the page stays 0 and every row is blanked.
            if (currentPage < 0)
            {
                currentPage = Math.Max(0, (int)Math.Floor((teams.Count - 1) / (double)PAGE_SIZE));
            }
            int rowCount = teams.Count - currentPage * PAGE_SIZE;
            if (rowCount < 1)
            {
                currentPage = 0;
                rowCount = teams.Count - currentPage * PAGE_SIZE;
            }
            if (rowCount > PAGE_SIZE) { rowCount = PAGE_SIZE; }
            for (int i = 0; i < rowCount; ++i)
            {
                int index = i + currentPage * PAGE_SIZE;
                // Scores show up to two decimals without trailing zeros, e.g. 12.5. Names over 24
                // characters are cut to 20 plus an ellipsis.
                string score = teams[index].Score.ToString("0.##");
                string name = teams[index].Name;
                if (name.Length > 24)
                {
                    name = name.Substring(0, 20) + "...";
                }
                int r = i + 2;
                int c = 1;
                table.Cell(r, c).Shape.TextFrame.TextRange.Text = score;
                table.Cell(r, c+1).Shape.TextFrame.TextRange.Text = name;
            }
            // Blanks rows left from a fuller page. At PAGE_SIZE 5, i stays below 10, so c is
            // always 1 and r is i + 2, the same cells the fill loop writes.
            for (int i = rowCount; i < PAGE_SIZE; ++i)
            {
                int r = i % 10 + 2;
                int c = (int)Math.Floor(i / 10.0) * 2 + 1;
                table.Cell(r, c).Shape.TextFrame.TextRange.Text = "";
                table.Cell(r, c + 1).Shape.TextFrame.TextRange.Text = "";
            }
        }

        internal override bool HandleNextSlide()
        {
            // The screenshot is requested from a continuation 500 ms later that is not awaited, so
            // true is returned at once.
            currentPage = 0;
            RefreshResults();
            Task.Delay(500).ContinueWith(
                t => { ControlModule.ShowSlideScreenShot(true); }
                );
            return true;
        }

        public override void HandleWindowSelectionChange(Selection sel)
        {
            // Currently we don't handle robust selection on the leader board
        }
        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
            // Currently we don't handle robust selection on the leader board
        }
    }

    /// <summary>
    /// Same paging and layout as TeamLeaderSlide, but reads TeamMVPScoreboard and adds a third
    /// column naming each team's leaders.
    /// </summary>
    internal class TeamMVPSlide : LeaderSlide
    {
        public const int PAGE_SIZE = 5;

        public int currentPage = 0;

        public override string SlideTypeText
        {
            get { return "Team MVP Board"; }
        }

        public override string SlideTypeIcon
        {
            get { return "\uF5A2"; }
        }

        public override int PageCount
        {
            get { return (int)Math.Ceiling(PollingSession.TeamScoreboard.Count / (float)PAGE_SIZE); }
        }

        public override int CurrentPage
        {
            get { return currentPage + 1; }
        }
        public override void NextPage()
        {
            ++currentPage;
            RefreshResults();
        }

        public override void PreviousPage()
        {
            --currentPage;
            RefreshResults();
        }

        public static TeamMVPSlide CreateSlide()
        {
            Presentation presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                Slide slide = TWASlide.GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);

                Shape titleShape = slide.Shapes[1];
                titleShape.Name = TITLE_SHAPE;
                titleShape.TextFrame.TextRange.Text = Translations.TeamMVPs;
                titleShape = slide.Shapes[2];
                if (titleShape != null) { titleShape.Delete(); }
                // Widths 1/5, 0.3 and 0.5 add up to the full table.
                float[] columnWidths = { 1.0f / 5, 0.3f, 0.5f };
                SetTableHeaders(AddTable(slide, PAGE_SIZE, columnWidths));
                slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.TeamMVPSlide.SaveValue());
                return LoadSlide(slide);
            }
            return null;
        }
        public static TeamMVPSlide LoadSlide(Slide slide)
        {
            if (slide != null)
            {
                TeamMVPSlide leaderSlide = new TeamMVPSlide();
                Enum.TryParse(slide.Tags[SLIDE_TYPE_TAG], out leaderSlide._slideType);
                leaderSlide._slide = slide;
                return leaderSlide;
            }
            return null;
        }

        private static void SetTableHeaders(Table table)
        {
            table.Cell(1, 1).Shape.TextFrame.TextRange.Text = Translations.Score;
            table.Cell(1, 2).Shape.TextFrame.TextRange.Text = Translations.Team;
            table.Cell(1, 3).Shape.TextFrame.TextRange.Text = Translations.MVPs;
        }

        internal void RefreshResults()
        {
            Shape shape = FindShape(TABLE_SHAPE);
            if (shape == null) { return; }

            Table table = shape.Table;
            if (currentPage < 0)
            {
                // Same wrap rules as TeamLeaderSlide.RefreshResults, applied to TeamMVPScoreboard.
                currentPage = Math.Max(0, (int)Math.Floor((PollingSession.TeamMVPScoreboard.Count - 1) / (double)PAGE_SIZE));
            }
            int rowCount = PollingSession.TeamMVPScoreboard.Count - currentPage * PAGE_SIZE;
            if (rowCount < 1)
            {
                currentPage = 0;
                rowCount = PollingSession.TeamMVPScoreboard.Count - currentPage * PAGE_SIZE;
            }
            if (rowCount > PAGE_SIZE) { rowCount = PAGE_SIZE; }
            for (int i = 0; i < rowCount; ++i)
            {
                int index = i + currentPage * PAGE_SIZE;
                SessionTeam team = PollingSession.TeamMVPScoreboard[index];
                string name = team.Name;
                if (name.Length > 24)
                {
                    name = name.Substring(0, 20) + "...";
                }
                int r = i + 2;
                int c = 1;
                string[] mvpNames = new string[] { "none" };
                double teamScore = 0;
                // With no leader, the score stays 0 and the name list stays "none". One to three
                // leaders are listed by name. Four or more collapse to "N tied".
                if (team.leaders != null && team.leaders.Count > 0)
                {
                    // In both branches the score shown is the first leader's TeamScore.
                    if (team.leaders.Count < 4)
                    {
                        teamScore = team.leaders[0].TeamScore;
                        var mvpNameList = new System.Collections.Generic.List<string>();
                        team.leaders.ForEach(
                            leader =>
                            {
                                mvpNameList.Add(leader.DisplayNameOrClicker);
                            });
                        mvpNames = mvpNameList.ToArray();
                    }
                    else
                    {
                        teamScore = team.leaders[0].TeamScore;
                        mvpNames = new string[] { $"{team.leaders.Count} tied" };
                    }
                }
                // Score and name fonts are fixed at 48 and 36. The MVP cell shrinks as 180 / (5 *
                // sqrt(n)) for n entries: 36 for one entry (including none or N tied), about 25.5
                // for two and 20.8 for three. N2 gives two decimals with the current culture's
                // group separators.
                table.Cell(r, c).Shape.TextFrame.TextRange.Font.Size = 48;
                table.Cell(r, c).Shape.TextFrame.TextRange.Text = teamScore.ToString("N2");
                table.Cell(r, c+1).Shape.TextFrame.TextRange.Font.Size = 36;
                table.Cell(r, c+1).Shape.TextFrame.TextRange.Text = name;
                table.Cell(r, c + 2).Shape.TextFrame.TextRange.Font.Size = (float)(180.0 / (5 * Math.Sqrt(mvpNames.Length)));
                table.Cell(r, c+2).Shape.TextFrame.TextRange.Text = string.Join(", ", mvpNames);
            }
            // Blanks all three columns of unused rows; c is always 1 at this page size.
            for (int i = rowCount; i < PAGE_SIZE; ++i)
            {
                int r = i % 10 + 2;
                int c = (int)Math.Floor(i / 10.0) * 2 + 1;
                table.Cell(r, c).Shape.TextFrame.TextRange.Text = "";
                table.Cell(r, c + 1).Shape.TextFrame.TextRange.Text = "";
                table.Cell(r, c + 2).Shape.TextFrame.TextRange.Text = "";
            }
        }

        private string MVPName(SessionParticipant participant)
        {
            return participant.DisplayNameOrClicker;
        }

        internal override bool HandleNextSlide()
        {
            currentPage = 0;
            RefreshResults();
            Task.Delay(500).ContinueWith(
                t => { ControlModule.ShowSlideScreenShot(true); }
                );
            return true;
        }

        public override void HandleWindowSelectionChange(Selection sel)
        {
            // Currently we don't handle robust selection on the leader board
        }
        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
            // Currently we don't handle robust selection on the leader board
        }
    }

}
