/*
 * Shows, for each team, the participant or tied participants in its leaders list, one page of
 * leader rows at a time. Entries come from PollingSession.UpdatedTeamMVPScoreBoard as SessionTeam
 * items. CreateSlide, LoadSlide and LayoutSlide follow the same steps as the other leader slides:
 * insert, tag, wrap, lay out and save. RefreshResults fills each visible row with a combined
 * "leader (team)" label and the first leader's team score. The display count on this slide cannot
 * be changed.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using ValvoTia;
using ValvoTia.Session;
using PelriZa;

namespace TalsaLix
{
    class DojoTeamMVPSlide : DojoLeaderSlide
    {
        public override string SlideTypeText
        {
            get
            {
                return "Team Leaders";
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
                // Rounds up: 11 teams over a pageSize of 5 give 3 pages.
                return (int)Math.Ceiling(PollingSession.TeamMVPScoreboard.Count / (float)pageSize);
            }
        }

        public static DojoTeamMVPSlide CreateSlide()
        {
            var presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                var slide = GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutText);


                // The title placeholder is named TITLE_SHAPE for later lookup, and the text
                // layout's second placeholder is deleted.
                var titleShape = slide.Shapes[1];
                titleShape.Name = TITLE_SHAPE;
                titleShape.TextFrame.TextRange.Text = Translations.TeamMVPs;

                titleShape = slide.Shapes[2];
                if (titleShape != null) titleShape.Delete();

                // Tagging the slide type lets LoadSlide rebuild the right slide kind from a saved
                // slide.
                slide.Tags.Add(SLIDE_TYPE_TAG, Utilities.Extensions.SaveValue(Slides.TPSlideType.DojoTeamMVPSlide));

                // LoadSlide must set _slide before LayoutSlide adds shapes; Save runs after
                // layout.
                var dojoslide = LoadSlide(slide);
                dojoslide.LayoutSlide();
                dojoslide.Save();
                return dojoslide;
            }
            return null;
        }

        protected override void LayoutSlide()
        {

            // Deletes up to ten leftover leader slots and the footer before the new layout is
            // built.
            for (var i = 0; i < 10; i++)
            {
                var leaderShape = FindShape(LEADER_TAG + i);
                leaderShape?.Delete();
            }

            var footerShape = FindShape(LEADER_FOOTER_TAG);
            footerShape?.Delete();

            // Sample avatars for the placeholder rows are taken by index from this folder's files,
            // in the order Directory.GetFiles returns them.
            var avatarPaths = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + "Resources\\TeamAvatars");

            for (var i = 0; i < pageSize; i++)
            {
                // The sample label uses the same "leader (team)" form that RefreshResults writes.
                var name = "Participant Name (Team Name)";
                InsertLeader(_slide, i, pageSize, name, avatarPaths[i], false, false);
            }

            InsertFooter(_slide, pageSize);
            SetAnimations(AnimEffect);
        }

        public static DojoTeamMVPSlide LoadSlide(Microsoft.Office.Interop.PowerPoint.Slide slide)
        {
            if (slide != null)
            {
                var dojoslide = new DojoTeamMVPSlide();
                // A missing or unreadable tag leaves _slideType at the enum default.
                Enum.TryParse<Slides.TPSlideType>(slide.Tags[SLIDE_TYPE_TAG], out dojoslide._slideType);
                dojoslide._slide = slide;

                dojoslide.LoadOptions();
                return dojoslide;
            }
            return null;
        }


        internal override void RefreshResults()
        {
            IList<SessionTeam> sbteamMVP = PollingSession.UpdatedTeamMVPScoreBoard;

            if (currentPage < 0)
            {
                 // A negative page jumps to the last page: 11 teams with pageSize 5 give
                 // floor(10/5) = 2; no teams clamp to 0.
                 currentPage = Math.Max(0, (int)Math.Floor((double) (sbteamMVP.Count - 1) / pageSize));
            }
            // Counts the teams left from this page on, such as 11 - 10 = 1 on page 2; a page past
            // the end wraps to 0, and the count is capped at pageSize.
            int maxShapeCount = sbteamMVP.Count - (currentPage * pageSize);

            if (maxShapeCount < 1)
            {
                currentPage = 0;
                maxShapeCount = sbteamMVP.Count - (currentPage * pageSize);
            }

            if (maxShapeCount > pageSize) maxShapeCount = pageSize;


            for (int i = 0; i < maxShapeCount; i++)
            {
                var leaderShape = FindShape(LEADER_TAG + i);
                leaderShape.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                var realIndex = i + (currentPage * pageSize);

                Microsoft.Office.Interop.PowerPoint.Shape shape = FindGroupShape(leaderShape.GroupItems, LEADER_AVATAR_TAG + i);
                // A team avatar becomes a picture fill through a temporary PNG; teams without one
                // get a hidden fill.
                if (sbteamMVP[realIndex].Avatar != null)
                {
                    string filePath = Utilities.Common.GetTempFileName("png");
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create((BitmapSource)sbteamMVP[realIndex].Avatar));
                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                        enc.Save(stream);

                    shape.Fill.UserPicture(filePath);
                    shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                }
                else
                {
                    shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                }


                var p = sbteamMVP[realIndex];
                // One leader is shown by name; several are shown as a count, such as "3 tied"; an
                // empty list gives "0 tied".
                string name = p.leaders.Count == 1 
                    ? p.leaders[0].DisplayNameOrClicker 
                    : $"{p.leaders.Count} tied";

                // Reads the first leader's TeamScore only when the list has entries, and falls
                // back to 0 otherwise.
                double score = p.leaders.Count > 0
                    ? p.leaders[0].TeamScore
                    : 0;

                // Passes rank 0 and no question counts; the label joins leader and team, for
                // example "3 tied (Blue)".
                PopulateLeader(leaderShape, i, 0, $"{name} ({p.Name})", score, PollingSession.TotalTeamPoints, 0, 0);
            }

            // Hides slots past the last team on this page.
            for (int j = maxShapeCount; j < pageSize; j++)
            {
                var leaderShape = FindShape(LEADER_TAG + j);
                leaderShape.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            }
                        
            var footerShape = FindShape(LEADER_FOOTER_TAG);
            footerShape.TextFrame.DeleteText();
            // The footer shows the team total with up to two decimals.
            footerShape.TextFrame.TextRange.InsertAfter($"{PollingSession.TotalTeamPoints:0.##} Total Points");
        }


        internal override bool HandleNextSlide()
        {
            // Restarts at the first page on each advance, refreshes, and returns true.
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

        public override void HandleWindowSelectionChange(Microsoft.Office.Interop.PowerPoint.Selection sel)
        {
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
        }

        /// <summary>
        /// Reports that this slide's display count cannot be changed.
        /// </summary>
        public override bool CanChangeDisplayCount => false;
    }

}
