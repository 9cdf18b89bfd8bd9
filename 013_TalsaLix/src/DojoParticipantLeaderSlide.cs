/*
 * Builds and refreshes a slide that shows participants from the polling session scoreboard, one
 * page of leader shape groups at a time. CreateSlide inserts a slide after the current one, tags
 * it with its slide type, wraps it through LoadSlide, lays out placeholder leader rows with
 * LayoutSlide and saves it. RefreshResults later fills those tagged shapes for the current page
 * from the updated scoreboard. It draws each avatar either as a picture or as initials on a
 * two-color gradient, and it hides unused rows. HandleNextSlide resets to the first page before
 * refreshing.
 */
using NLog;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ValvoTia.Session;
using PelriZa;

namespace TalsaLix
{
    class DojoParticipantLeaderSlide : DojoLeaderSlide
    {
        public override string SlideTypeText
        {
            get
            {
                return "Participant Leaders";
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
                // Rounds up so a partial page counts as a page: 12 entries with a pageSize of 5
                // give 2.4, which becomes 3 pages.
                return (int)Math.Ceiling(PollingSession.ScoreBoard.Count / (float)pageSize);
            }
        }

        public static DojoParticipantLeaderSlide CreateSlide()
        {
            var presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                // The new slide goes right after the current one; the text layout supplies a title
                // placeholder as shape 1 and a body placeholder as shape 2.
                var slide = GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutText);


                // Renamed to TITLE_SHAPE so the title can be found by name later.
                var titleShape = slide.Shapes[1];
                titleShape.Name = TITLE_SHAPE;
                titleShape.TextFrame.TextRange.Text = Translations.ParticipantLeaderBoard;

                // The body placeholder is removed because the leader rows are drawn as their own
                // shapes.
                titleShape = slide.Shapes[2];
                if (titleShape != null) titleShape.Delete();

                // LoadSlide parses this tag back into _slideType whenever the slide is reopened.
                slide.Tags.Add(SLIDE_TYPE_TAG, Utilities.Extensions.SaveValue(Slides.TPSlideType.DojoParticipantLeaderboardSlide));

                // LoadSlide runs first so that _slide is set before LayoutSlide places shapes on
                // it; Save runs only after the shapes exist.
                var dojoslide = LoadSlide(slide);
                dojoslide.LayoutSlide();
                dojoslide.Save();
                return dojoslide;
            }
            return null;
        }

        protected override void LayoutSlide()
        {
            // Removes leader shapes left from an earlier layout, up to ten slots, so that running
            // the layout again does not stack duplicates; FindShape can return null, hence the
            // null-conditional delete.
            for (var i = 0; i < 10; i++)
            {
                var leaderShape = FindShape(LEADER_TAG + i);
                leaderShape?.Delete();
            }

            var footerShape = FindShape(LEADER_FOOTER_TAG);
            footerShape?.Delete();

            // Adds one placeholder row per slot on a page, each with sample text and no avatar
            // image path.
            for (var i = 0; i < pageSize; i++)
            {
                var name = "Participant Name";
                InsertLeader(_slide, i, pageSize, name, null, true, true);
            }

            // The footer is placed for pageSize rows, and then the slide's AnimEffect is applied.
            InsertFooter(_slide, pageSize);
            SetAnimations(AnimEffect);
        }

        public static DojoParticipantLeaderSlide LoadSlide(Microsoft.Office.Interop.PowerPoint.Slide slide)
        {
            if (slide != null)
            {
                var dojoslide = new DojoParticipantLeaderSlide();
                // If the tag is missing or cannot be parsed, TryParse leaves _slideType at the
                // enum's default value.
                Enum.TryParse<Slides.TPSlideType>(slide.Tags[SLIDE_TYPE_TAG], out dojoslide._slideType);
                dojoslide._slide = slide;

                dojoslide.LoadOptions();
                return dojoslide;
            }
            return null;
        }

        internal override void RefreshResults()
        {
            var scoreboard = PollingSession.UpdatedScoreBoard;

            // A negative page means "go to the last page": 12 entries with pageSize 5 give
            // floor(11/5) = 2, while an empty scoreboard gives floor(-1/5) = -1, which is clamped
            // to 0.
            if (currentPage < 0)
            {
                currentPage = Math.Max(0, (int)Math.Floor((double) (scoreboard.Count - 1) / pageSize));
            }
            // Counts the entries left from the start of this page; with 12 entries on page 2, that
            // is 12 - 10 = 2.
            int maxShapeCount = scoreboard.Count-(currentPage * pageSize);

            // Past the end (page 3 of 12 entries gives -3), the view wraps back to the first page;
            // an empty scoreboard stays at 0 and every slot gets hidden.
            if (maxShapeCount < 1)
            {
                currentPage = 0;
                maxShapeCount = scoreboard.Count - (currentPage * pageSize);
            }

            // Caps the count at one page, so page 0 of 12 entries shows 5 rows.
            if (maxShapeCount > pageSize) maxShapeCount = pageSize;

            for (int i = 0; i < maxShapeCount; i++)
            {
                var leaderShape = FindShape(LEADER_TAG + i);
                leaderShape.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                // Maps the on-slide slot to a scoreboard index: slot 1 on page 2 is entry 11.
                int realIndex =  i + (currentPage * pageSize);


                Microsoft.Office.Interop.PowerPoint.Shape shape = FindGroupShape(leaderShape.GroupItems, LEADER_AVATAR_TAG + i);
                // The avatar is written to a temporary PNG because Fill.UserPicture takes a file
                // path; the file is deleted once the fill has loaded it.
                if (scoreboard[realIndex].HasAvatar)
                {
                    shape.TextFrame.DeleteText();
                    string filePath = Utilities.Common.GetTempFileName("png");
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create((BitmapSource)scoreboard[realIndex].Avatar));
                    using (FileStream stream = new FileStream(filePath, FileMode.Create))
                        enc.Save(stream);

                    shape.Fill.UserPicture(filePath);
                    shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                    System.IO.File.Delete(filePath);
                } else
                {
                    // Without an avatar, the slot shows the participant's initials, unwrapped and
                    // vertically centered, over a horizontal gradient.
                    shape.TextFrame.DeleteText();
                    shape.TextFrame.WordWrap = Microsoft.Office.Core.MsoTriState.msoFalse;
                    shape.TextFrame.TextRange.InsertAfter(scoreboard[realIndex].Initials);
                    shape.TextFrame.VerticalAnchor = Microsoft.Office.Core.MsoVerticalAnchor.msoAnchorMiddle;
                    shape.Fill.TwoColorGradient(Microsoft.Office.Core.MsoGradientStyle.msoGradientHorizontal, 1);

                    // The first two stops of the participant's AvatarBrush become the fill's stops
                    // 1 and 2, since Office gradient stops count from 1; transparency is cleared
                    // on both.
                    var gcolor = scoreboard[realIndex].AvatarBrush.GradientStops[0].Color;
                    System.Drawing.Color col1 = System.Drawing.Color.FromArgb(0, gcolor.R, gcolor.G, gcolor.B);
                    shape.Fill.GradientStops[1].Color.RGB = Utilities.PPConvenience.FixColor(col1.ToArgb());
                    shape.Fill.GradientStops[1].Transparency = 0.0f;

                    gcolor = scoreboard[realIndex].AvatarBrush.GradientStops[1].Color;
                    System.Drawing.Color col2 = System.Drawing.Color.FromArgb(0, gcolor.R, gcolor.G, gcolor.B);
                    shape.Fill.GradientStops[2].Color.RGB = Utilities.PPConvenience.FixColor(col2.ToArgb());
                    shape.Fill.GradientStops[2].Transparency = 0.0f;
                    shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                } 

                var p = scoreboard[realIndex];
                // Slots are addressed by i while the data comes from realIndex, so the same slots
                // are reused on every page.
                PopulateLeader(leaderShape, i, p.Rank, p.DisplayNameOrClicker, p.Score, PollingSession.TotalPoints, p.CorrectQuestions, PollingSession.TotalGradedQuestions);
            }

            // Slots beyond the last entry are hidden rather than deleted, so a later page or
            // refresh can show them again.
            for (int j = maxShapeCount; j < pageSize; j++)
            {
                var leaderShape = FindShape(LEADER_TAG + j);
                leaderShape.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            }

            var footerShape = FindShape(LEADER_FOOTER_TAG);
            footerShape.TextFrame.DeleteText();
            // "0.##" drops trailing zeros: 40 prints as "40 Total Points" and 12.5 as "12.5 Total
            // Points".
            footerShape.TextFrame.TextRange.InsertAfter($"{PollingSession.TotalPoints:0.##} Total Points");
        }


        internal override bool HandleNextSlide()
        {
            // Each advance onto this slide starts from the first page.
            currentPage = 0;

            RefreshResults();

            // Delay to allow animations to run
            System.Threading.Tasks.Task.Delay(500).ContinueWith(t =>
            {
                // Clear animation thing
                ControlModule.ShowSlideScreenShot(true);
            });
            // Always returns true at once; the screenshot call runs about 500 ms later from a task
            // continuation, outside this call.
            return true;
        }

        /// <summary>
        /// Selection changes are ignored on this slide.
        /// </summary>
        public override void HandleWindowSelectionChange(Microsoft.Office.Interop.PowerPoint.Selection sel)
        {
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
        }
    }

}
