/*
 * Lays out and fills a team ranking slide page by page, with the same flow as the participant
 * leader slide but fed by the team scoreboard. CreateSlide inserts and tags the slide, and
 * LayoutSlide builds placeholder rows whose sample avatars come from the application's
 * Resources\TeamAvatars folder. RefreshResults fills the rows for the current page from
 * PollingSession.UpdatedTeamScoreBoard. It measures scores against the team point total and passes
 * no question counts.
 */
using NLog;
using System;
using System.IO;
using System.Windows.Media.Imaging;
using ValvoTia;
using ValvoTia.Session;
using PelriZa;

namespace TalsaLix
{
    class DojoTeamLeaderSlide : DojoLeaderSlide
    {
        public override string SlideTypeText
        {
            get
            {
                return "Team Ranking";
            }
        }

        public override string SlideTypeIcon
        {
            get
            {
                return "\uF2EB";
            }
        }

        public override int PageCount
        {
            get
            {
                // Rounds partial pages up: 7 teams over a page size of 5 make 2 pages.
                return (int)Math.Ceiling(PollingSession.Teams.Count / (float)PageSize);
            }
        }

        public static DojoTeamLeaderSlide CreateSlide()
        {
            var presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                var slide = GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutText);


                // The title placeholder is renamed to TITLE_SHAPE so it can be found again by
                // name.
                var titleShape = slide.Shapes[1];
                titleShape.Name = TITLE_SHAPE;
                titleShape.TextFrame.TextRange.Text = Translations.TeamLeaderBoard;

                // The text layout's body placeholder is not used by the leader rows, so it is
                // deleted.
                titleShape = slide.Shapes[2];
                if (titleShape != null) titleShape.Delete();

                // Stores the slide type so that LoadSlide can restore _slideType from the slide
                // later.
                slide.Tags.Add(SLIDE_TYPE_TAG, Utilities.Extensions.SaveValue(Slides.TPSlideType.DojoTeamLeaderboardSlide));

                
                // LoadSlide sets _slide, which LayoutSlide needs; Save comes last, once the shapes
                // are in place.
                var dojoslide = LoadSlide(slide);
                dojoslide.LayoutSlide();
                dojoslide.Save();
                return dojoslide;
            }
            return null;
        }

        protected override void LayoutSlide()
        {

            // Clears up to ten old leader slots and the footer, so that a repeated layout starts
            // from an empty slide.
            for (var i = 0; i < 10; i++)
            {
                var leaderShape = FindShape(LEADER_TAG + i);
                leaderShape?.Delete();
            }

            var footerShape = FindShape(LEADER_FOOTER_TAG);
            footerShape?.Delete();

            // Placeholder row i takes the i-th file of this folder as its sample avatar, in
            // whatever order Directory.GetFiles returns them.
            var avatarPaths = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Resources\\TeamAvatars");

            for (var i = 0; i < pageSize; i++)
            {
                var name = "Team Name";
                InsertLeader(_slide, i, pageSize, name, avatarPaths[i], false, true);
            }

            InsertFooter(_slide, pageSize);
            SetAnimations(AnimEffect);
        }

        public static DojoTeamLeaderSlide LoadSlide(Microsoft.Office.Interop.PowerPoint.Slide slide)
        {
            if (slide != null)
            {
                var dojoslide = new DojoTeamLeaderSlide();
                // An unparsable or missing tag leaves _slideType at the enum default.
                Enum.TryParse<Slides.TPSlideType>(slide.Tags[SLIDE_TYPE_TAG], out dojoslide._slideType);
                dojoslide._slide = slide;

                dojoslide.LoadOptions();
                return dojoslide;
            }
            return null;
        }
        

        internal override void RefreshResults()
        {
            var sbteam = PollingSession.UpdatedTeamScoreBoard;

            // A negative page selects the last page: 7 teams with pageSize 5 give floor(6/5) = 1;
            // no teams give -1, which is clamped to 0.
            if (currentPage < 0)
            {
                currentPage = Math.Max(0, (int)Math.Floor((double) (sbteam.Count - 1) / pageSize));
            }
            // Counts the teams left from this page on: 7 - 5 = 2 on page 1, which is below the
            // cap, so 2 rows show.
            int maxShapeCount = sbteam.Count - (currentPage * pageSize);

            // A page past the end wraps back to page 0.
            if (maxShapeCount < 1)
            {
                currentPage = 0;
                maxShapeCount = sbteam.Count - (currentPage * pageSize);
            }

            if (maxShapeCount > pageSize) maxShapeCount = pageSize;

            for (int i = 0; i < maxShapeCount; i++)
            {
                var leaderShape = FindShape(LEADER_TAG + i);
                leaderShape.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                var realIndex = i + (currentPage * pageSize);

                Microsoft.Office.Interop.PowerPoint.Shape shape = FindGroupShape(leaderShape.GroupItems, LEADER_AVATAR_TAG + i);
                // A team with an avatar gets it as a picture fill, written through a temporary
                // PNG; without one the fill is hidden, and no initials are drawn for teams.
                if (sbteam[realIndex].Avatar != null)
                {
                    string filePath = Utilities.Common.GetTempFileName("png");
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create((BitmapSource)sbteam[realIndex].Avatar));
                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                        enc.Save(stream);

                    shape.Fill.UserPicture(filePath);
                    shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                }
                else
                {                    
                    shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                }


                var p = sbteam[realIndex];
                // Teams pass 0 for both the correct and the graded question counts, and their
                // score is set against TotalTeamPoints.
                PopulateLeader(leaderShape, i, p.Rank, p.Name, p.Score, PollingSession.TotalTeamPoints, 0, 0);
            }

            // Hides the unused slots so a short last page shows no stale teams.
            for (int j = maxShapeCount; j < pageSize; j++)
            {
                var leaderShape = FindShape(LEADER_TAG + j);
                leaderShape.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            }
            
            var footerShape = FindShape(LEADER_FOOTER_TAG);
            footerShape.TextFrame.DeleteText();
            // Prints the team total with at most two decimals, such as "12.5 Total Points".
            footerShape.TextFrame.TextRange.InsertAfter($"{PollingSession.TotalTeamPoints:0.##} Total Points");
        }


        internal override bool HandleNextSlide()
        {
            // Each advance onto the slide restarts paging at the first page, then refreshes and
            // returns true.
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
        /// This slide takes no action on selection changes.
        /// </summary>
        public override void HandleWindowSelectionChange(Microsoft.Office.Interop.PowerPoint.Selection sel)
        {
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
        }
    }

}
