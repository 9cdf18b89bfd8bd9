/*
 * Base for leaderboard slides. It lays out one grouped row of shapes per leader, fills those rows
 * with results, pages through them and animates their entrance. InsertLeader and InsertFooter
 * build the shapes with sample values and name each part with a tag prefix plus the row index.
 * PopulateLeader and SetAnimations later find the same parts by those names. Page size and
 * animation effect are kept as JSON in a slide tag, which Save writes and LoadOptions reads back.
 * Changing PageSize or AnimEffect rebuilds the layout or animations and then saves, while paging
 * moves currentPage and hands off to the subclass's RefreshResults.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using TalsaLix.Enums;
using TalsaLix.SlideObjects;
using TalsaLix.Utilities;
using PelriZa;

#nullable disable
namespace TalsaLix
{
    internal abstract class DojoLeaderSlide : LeaderSlide
    {
        /// <summary>
        /// Zero-based page being shown; CurrentPage reports it one-based.
        /// </summary>
        public int currentPage;
        private TWAnimationEffect animationEffect = TWAnimationEffect.Bounce;
        /// <summary>
        /// Shape-name prefixes that get the row index appended, e.g. TWLeaderName2 for the third
        /// row. Builders and readers below must use the same prefix and index for a lookup to find
        /// the shape.
        /// </summary>
        protected static string LEADER_TAG = "TWLeader";
        protected static string LEADER_AVATAR_TAG = "TWLeaderAvatar";
        protected static string LEADER_NAME_TAG = "TWLeaderName";
        protected static string LEADER_POINTS_TAG = "TWLeaderPoints";
        protected static string LEADER_CORRECT_TAG = "TWLeaderCorrect";
        protected static string LEADER_SHAPE_TAG = "TWLeaderShape";
        protected static string LEADER_PROGRESS_TAG = "TWLeaderProgress";
        protected static string LEADER_FOOTER_TAG = "TWLeaderFooter";
        /// <summary>
        /// Key of the slide tag holding the serialized LeaderOptions, unlike the prefixes above,
        /// which name shapes.
        /// </summary>
        protected static string LEADER_OPTIONS_TAG = "TWLEADER_OPTIONS";
        /// <summary>
        /// Fly-in directions cycled by row index modulo 5, so rows 0 and 5 both enter from the top.
        /// </summary>
        private MsoAnimDirection[] directions = new MsoAnimDirection[5]
        {
      MsoAnimDirection.msoAnimDirectionTop,
      MsoAnimDirection.msoAnimDirectionTopRight,
      MsoAnimDirection.msoAnimDirectionTopLeft,
      MsoAnimDirection.msoAnimDirectionBottomRight,
      MsoAnimDirection.msoAnimDirectionBottomLeft
        };

        internal abstract void RefreshResults();

        protected abstract void LayoutSlide();

        public override int CurrentPage => this.currentPage + 1;

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "False Positive from relations with ControlModule")]
        protected void LoadOptions()
        {
            // A slide that was never saved has no options tag; returning keeps the current
            // pageSize and the Bounce default.
            string tag = this._slide.Tags[DojoLeaderSlide.LEADER_OPTIONS_TAG];
            if (tag == null)
                return;
            DojoLeaderSlide.LeaderOptions leaderOptions = JsonConvert.DeserializeObject<DojoLeaderSlide.LeaderOptions>(tag);
            if (leaderOptions == null)
                return;
            this.pageSize = leaderOptions.pageSize;
            this.animationEffect = leaderOptions.animationEffect;
        }

        public override void Save()
        {
            // Base state is saved first, then the options are added under their fixed tag key.
            base.Save();
            DojoLeaderSlide.LeaderOptions leaderOptions = new DojoLeaderSlide.LeaderOptions()
            {
                pageSize = this.pageSize,
                animationEffect = this.animationEffect
            };
            this._slide.Tags.Add(DojoLeaderSlide.LEADER_OPTIONS_TAG, JsonConvert.SerializeObject(leaderOptions));
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "False Positive from relations with ControlModule")]
        protected static void InsertFooter(Slide slide, int pageSize)
        {
            // Text grows when fewer than five rows are shown. A pageSize of 5 or more gives scale
            // 1, while pageSize 2 gives 2.5, making the box 75 points high with its top 95 points
            // above the slide bottom.
            float scale = 5f / (float)Math.Min(pageSize, 5);
            PageSetup pageSetup = ControlModule._activePresentation.ppPresentation.PageSetup;
            float slideWidth = pageSetup.SlideWidth;
            float slideHeight = pageSetup.SlideHeight;
            float top = slideHeight - (20f + 30f * scale);
            // Centered horizontally with a 100-point margin on each side.
            float width = slideWidth - 200f;
            float height = 30f * scale;
            Shape shape = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 100f, top, width, height);
            shape.TextFrame.TextRange.Font.Size *= scale;
            shape.TextEffect.Alignment = MsoTextEffectAlignment.msoTextEffectAlignmentCentered;
            // Counts 1000 points per row, matching the sample scores in InsertLeader, so pageSize
            // 3 reads 3000 Total Points.
            shape.TextFrame.TextRange.InsertBefore(string.Format("{0:0.##} Total Points", pageSize * 1000));
            // Named with the bare footer tag and no index, since only one footer is added per
            // call.
            shape.Name = DojoLeaderSlide.LEADER_FOOTER_TAG;
        }

        /// <summary>
        /// Overwrites the texts and bar of an existing leader group with real results. Index
        /// selects the named parts, and rank is the number displayed, which need not equal index +
        /// 1.
        /// </summary>
        protected void PopulateLeader(Shape leaderShape, int index, int rank, string displayName, double score, double possibleScore, int correctCount, int gradedCount)
        {
            // Each text part is looked up inside the group by its tag plus index; a part not found
            // in the group is skipped.
            Shape nameShape = DojoLeaderSlide.FindGroupShape(leaderShape.GroupItems, DojoLeaderSlide.LEADER_NAME_TAG + index);
            if (nameShape != null)
            {
                nameShape.TextFrame.DeleteText();
                // A positive rank becomes a prefix such as 2. before the name, and rank 0 or less
                // shows the name alone; the result is padded with spaces to 50 characters.
                nameShape.TextFrame.TextRange.InsertBefore((rank > 0 ? string.Format("{0}. {1}", rank, displayName) : displayName).PadRight(50, ' '));
            }
            Shape pointsShape = DojoLeaderSlide.FindGroupShape(leaderShape.GroupItems, DojoLeaderSlide.LEADER_POINTS_TAG + index);
            if (pointsShape != null)
            {
                pointsShape.TextFrame.DeleteText();
                // Score keeps at most two decimals and is right-aligned in 8 characters, so 1234.5
                // gets two leading spaces.
                pointsShape.TextFrame.TextRange.InsertBefore(string.Format("{0}", string.Format("{0:0.##}", score).PadLeft(8, ' ')));
            }
            Shape correctShape = DojoLeaderSlide.FindGroupShape(leaderShape.GroupItems, DojoLeaderSlide.LEADER_CORRECT_TAG + index);
            if (correctShape != null)
            {
                correctShape.TextFrame.DeleteText();
                // With nothing graded the box is left empty instead of showing 0/0.
                if (gradedCount > 0)
                    correctShape.TextFrame.TextRange.InsertBefore(string.Format("{0}/{1}", correctCount, gradedCount).PadLeft(8, ' '));
            }
            Shape progressBar = DojoLeaderSlide.FindGroupShape(leaderShape.GroupItems, DojoLeaderSlide.LEADER_PROGRESS_TAG + index);
            Shape progressBackground = DojoLeaderSlide.FindGroupShape(leaderShape.GroupItems, "PROGRESS_BACKGROUND" + index);
            // Bar width is the share of the possible score times the background width: 750 of 1000
            // on a 300-point track gives 225. A possible score of zero or less collapses the bar
            // to zero.
            if (possibleScore > 0.0)
                progressBar.Width = progressBackground.Width * (float)(score / possibleScore);
            else
                progressBar.Width = 0.0f;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "False Positive from relations with ControlModule")]
        protected static void InsertLeader(Slide slide, int index, int pageSize, string name, string imageUrl = null, bool hasCorrectShape = true, bool hasRank = true)
        {
            // Holds a single theme color, so index modulo its length is always 0 and every bar
            // uses Accent1.
            ThemeColor[] themeColorArray = new ThemeColor[1]
            {
        slide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent1)
            };
            // Collects the name of every shape added below so that all of them can be grouped in
            // one Range call at the end.
            List<string> shapeNames = new List<string>();
            // Scale is fixed at 1 here, so every product with it equals its base size.
            float scale = 1f;
            PageSetup pageSetup = ControlModule._activePresentation.ppPresentation.PageSetup;
            // One column spans the slide minus 200 points. Beyond five rows, two columns share the
            // width minus 150 points, covering 50-point outer margins and a 50-point gap.
            float slotWidth = pageSetup.SlideWidth - 200f;
            if (pageSize > 5)
                slotWidth = (pageSetup.SlideWidth - 150f) / 2f;
            // Rows share the height below a 120-point top band, with room for one extra row. Five
            // or more rows on a 540-point-high slide get 70 points each.
            float rowHeight = (pageSetup.SlideHeight - 120f) / (float)(Math.Min(pageSize, 5) + 1);
            // Track for the name and progress bar, leaving room for the avatar on the left and the
            // score column on the right.
            float trackWidth = slotWidth - 170f;
            Shape frame = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, 0.0f, 0.0f, slotWidth, 66f * scale);
            frame.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            frame.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            frame.Name = DojoLeaderSlide.LEADER_SHAPE_TAG + index;
            frame.Fill.Visible = MsoTriState.msoFalse;
            frame.Line.ForeColor.RGB = PPConvenience.FixColor(System.Drawing.Color.LightGray.ToArgb());
            // Keeps a visible outline when the default line weight is zero or less.
            if ((double)frame.Line.Weight <= 0.0)
                frame.Line.Weight = 3f;
            shapeNames.Add(frame.Name);
            Shape avatar = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, 8f, 8f * scale, 50f * scale, 50f * scale);
            avatar.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            avatar.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            avatar.Name = DojoLeaderSlide.LEADER_AVATAR_TAG + index;
            avatar.Line.Visible = MsoTriState.msoFalse;
            // With an image path the oval shows that picture. Otherwise it shows a question mark
            // on a two-stop gradient taken from the first avatar brush.
            if (imageUrl != null)
                avatar.Fill.UserPicture(imageUrl);
            else
            {
                avatar.TextFrame.DeleteText();
                avatar.TextFrame.WordWrap = MsoTriState.msoFalse;
                avatar.TextFrame.TextRange.InsertAfter("?");
                avatar.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorMiddle;
                avatar.Fill.TwoColorGradient(MsoGradientStyle.msoGradientHorizontal, 1);
                System.Windows.Media.Color color1 = BaseAvatar.AvatarBrushes[0].GradientStops[0].Color;
                System.Drawing.Color color2 = System.Drawing.Color.FromArgb(0, color1.R, color1.G, color1.B);
                avatar.Fill.GradientStops[1].Color.RGB = PPConvenience.FixColor(color2.ToArgb());
                avatar.Fill.GradientStops[1].Transparency = 0.0f;
                System.Windows.Media.Color color3 = BaseAvatar.AvatarBrushes[0].GradientStops[1].Color;
                System.Drawing.Color color4 = System.Drawing.Color.FromArgb(0, color3.R, color3.G, color3.B);
                avatar.Fill.GradientStops[2].Color.RGB = PPConvenience.FixColor(color4.ToArgb());
                avatar.Fill.GradientStops[2].Transparency = 0.0f;
                avatar.Fill.Visible = MsoTriState.msoTrue;
            }
            shapeNames.Add(avatar.Name);
            Shape nameShape = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 58f, 8f * scale, trackWidth, 30f * scale);
            nameShape.TextFrame.TextRange.Font.Size *= scale;
            // Sample rank is index plus one, so row 0 reads 1. before the name; PopulateLeader
            // replaces this text later.
            string str = hasRank ? string.Format("{0}. {1}", (index + 1), name) : name;
            nameShape.TextFrame.TextRange.InsertBefore(str.PadRight(50, ' '));
            nameShape.TextEffect.Alignment = MsoTextEffectAlignment.msoTextEffectAlignmentLeft;
            nameShape.Name = DojoLeaderSlide.LEADER_NAME_TAG + index;
            shapeNames.Add(nameShape.Name);
            // Placeholder scores fall by 1000 per row: with pageSize 5, row 0 shows 5000 and row 4
            // shows 1000.
            double sampleScore = (double)(pageSize - index) * 1000.0;
            // Without a correct-count box, the points box moves 10 points lower toward the middle
            // of the row.
            float top = hasCorrectShape ? 8f * scale : 18f * scale;
            Shape pointsShape = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, slotWidth - 96f, top, 88f, 30f * scale);
            pointsShape.TextFrame.TextRange.Font.Size *= scale;
            pointsShape.TextEffect.Alignment = MsoTextEffectAlignment.msoTextEffectAlignmentRight;
            pointsShape.TextFrame.TextRange.InsertBefore(string.Format("{0}", sampleScore).PadLeft(8, ' '));
            pointsShape.Name = DojoLeaderSlide.LEADER_POINTS_TAG + index;
            shapeNames.Add(pointsShape.Name);
            if (hasCorrectShape)
            {
                Shape correctShape = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, slotWidth - 96f, scale * 34f, 88f, scale * 30f);
                correctShape.TextFrame.TextRange.Font.Size *= scale;
                correctShape.TextEffect.Alignment = MsoTextEffectAlignment.msoTextEffectAlignmentRight;
                // Sample count mirrors the score, so row 1 of 5 reads 4/5.
                correctShape.TextFrame.TextRange.InsertBefore(string.Format("{0}/{1}", (pageSize - index), pageSize).PadLeft(8, ' '));
                correctShape.Name = DojoLeaderSlide.LEADER_CORRECT_TAG + index;
                shapeNames.Add(correctShape.Name);
            }
            Shape progressBackground = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, 66f, 38f * scale, trackWidth, 10f * scale);
            progressBackground.Name = "PROGRESS_BACKGROUND" + index;
            progressBackground.Fill.ForeColor.RGB = PPConvenience.FixColor(System.Drawing.Color.LightGray.ToArgb());
            progressBackground.Line.Visible = MsoTriState.msoFalse;
            shapeNames.Add(progressBackground.Name);
            // Sample bar length is (pageSize - index) / pageSize of the track, e.g. 80 percent for
            // row 1 of 5. It is drawn at the same position as the gray background.
            Shape progressBar = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, 66f, 38f * scale, (float)(sampleScore / ((double)pageSize * 1000.0) * (double)trackWidth), 10f * scale);
            progressBar.Name = DojoLeaderSlide.LEADER_PROGRESS_TAG + index;
            progressBar.Fill.TwoColorGradient(MsoGradientStyle.msoGradientHorizontal, 1);
            progressBar.Fill.GradientStops[1].Color.ObjectThemeColor = (MsoThemeColorIndex)themeColorArray[index % themeColorArray.Length].ThemeColorSchemeIndex;
            progressBar.Fill.GradientStops[2].Color.ObjectThemeColor = (MsoThemeColorIndex)themeColorArray[index % themeColorArray.Length].ThemeColorSchemeIndex;
            progressBar.Fill.GradientStops[2].Color.Brightness = 0.5f;
            progressBar.Line.Visible = MsoTriState.msoFalse;
            shapeNames.Add(progressBar.Name);
            // The group is named LEADER_TAG plus index, which SetAnimations uses to find it;
            // PopulateLeader searches the group's GroupItems for the part names.
            Shape group = slide.Shapes.Range(shapeNames.ToArray()).Group();
            group.Name = DojoLeaderSlide.LEADER_TAG + index;
            if (pageSize > 5)
            {
                // In two columns, index / 5 rounded down picks the column and index % 5 the row.
                // Index 7 lands in column 1, row 2, at left 100 + slotWidth.
                group.Left = 50f + (slotWidth + 50f) * (float)Math.Floor((double)(index / 5f));
                group.Top = 120f + rowHeight * (float)(index % 5);
            }
            else
            {
                group.Left = 100f;
                // Single column at the 100-point margin, one row per index.
                group.Top = 120f + rowHeight * (float)index;
            }
        }

        public override void NextPage()
        {
            // RefreshResults is expected to redraw for the new currentPage. GotoClick then goes
            // through the presentation's slide show window.
            ++this.currentPage;
            this.RefreshResults();
            ControlModule._activePresentation.ppPresentation.SlideShowWindow.View.GotoClick(-2);
        }

        public override void PreviousPage()
        {
            --this.currentPage;
            this.RefreshResults();
            ControlModule._activePresentation.ppPresentation.SlideShowWindow.View.GotoClick(-2);
        }

        public virtual bool CanChangeDisplayCount => true;

        public int PageSize
        {
            get => this.pageSize;
            set
            {
                // Rebuilds the slide for the new size, then Save writes it into the options tag.
                // Unlike AnimEffect, this happens even when the value is unchanged.
                this.pageSize = value;
                this.LayoutSlide();
                this.Save();
            }
        }

        public TWAnimationEffect AnimEffect
        {
            get => this.animationEffect;
            set
            {
                // An unchanged value skips rebuilding the animations and saving.
                if (this.animationEffect == value)
                    return;
                this.animationEffect = value;
                this.SetAnimations(this.animationEffect);
                this.Save();
            }
        }

        /// <summary>
        /// Start delay for the row that enters first. Together with the offset and duration below,
        /// it sets every row's timing in SetAnimations.
        /// </summary>
        protected float GetAnimationDelay(TWAnimationEffect effectType)
        {
            switch (effectType)
            {
                case TWAnimationEffect.Bounce:
                    return 0.1f;
                case TWAnimationEffect.FlyIn:
                    return 0.5f;
                default:
                    return 0.0f;
            }
        }

        /// <summary>
        /// Gap between the start times of successive rows.
        /// </summary>
        protected float GetAnimationOffset(TWAnimationEffect effectType)
        {
            switch (effectType)
            {
                case TWAnimationEffect.Bounce:
                    return 0.5f;
                case TWAnimationEffect.FlyIn:
                    return 0.2f;
                default:
                    return 0.5f;
            }
        }

        /// <summary>
        /// Length of each row's entrance effect.
        /// </summary>
        protected float GetAnimationDuration(TWAnimationEffect effectType)
        {
            switch (effectType)
            {
                case TWAnimationEffect.Bounce:
                    return 1.5f;
                case TWAnimationEffect.FlyIn:
                    return 2f;
                default:
                    return 1f;
            }
        }

        protected void SetAnimations(TWAnimationEffect effectType)
        {
            float animationDelay = this.GetAnimationDelay(effectType);
            float animationOffset = this.GetAnimationOffset(effectType);
            float animationDuration = this.GetAnimationDuration(effectType);
            // Walks from the last row to the first, so the bottom of the list enters first. Start
            // time is delay + offset × (pageSize − index − 1), so row pageSize−1 starts after the
            // bare delay.
            for (int index = this.pageSize - 1; index > -1; --index)
            {
                Shape shape = this.FindShape(DojoLeaderSlide.LEADER_TAG + index);
                // Old animations are cleared for every row, so choosing None leaves all rows
                // unanimated.
                TWSlideObject.ClearAnimations(this._slide, shape);
                if (effectType != TWAnimationEffect.None)
                {
                    if (TWAnimationEffectUtility.IsDirectional(effectType))
                    {
                        // Direction is chosen before index may be rewritten, so row 0 still enters
                        // from the top.
                        MsoAnimDirection direction = this.directions[index % this.directions.Length];
                        // Rewriting row 0's index to -3 moves its start three offsets past its
                        // normal slot and ends the loop after this pass. With pageSize 5, delay
                        // 0.1 and offset 0.5, rows 4 to 1 start at 0.1, 0.6, 1.1 and 1.6, and row
                        // 0 at 3.6.
                        if (index == 0)
                            index = -3;
                        TWSlideObject.AddDirectionAnimation(this._slide, shape, TWAnimationEffectUtility.GetMsoEffect(effectType), MsoAnimTriggerType.msoAnimTriggerWithPrevious, animationDuration, animationDelay + animationOffset * (float)(this.pageSize - index - 1), direction);
                        // Only the first row gets a flash bulb, starting when its move ends: 3.6
                        // plus the effect's duration in the example above.
                        if (index == -3)
                            TWSlideObject.AddEffectAnimation(this._slide, shape, MsoAnimEffect.msoAnimEffectFlashBulb, MsoAnimTriggerType.msoAnimTriggerWithPrevious, 1f, animationDelay + animationOffset * (float)(this.pageSize - index - 1) + animationDuration);
                    }
                    else
                    {
                        // Non-directional effects delay row 0 by one extra offset: 0.1 + 0.5 × 5 =
                        // 2.6 instead of 2.1 in the same example.
                        if (index == 0)
                            index = -1;
                        TWSlideObject.AddAppearAnimation(this._slide, shape, TWAnimationEffectUtility.GetMsoEffect(effectType), MsoAnimTriggerType.msoAnimTriggerWithPrevious, animationDuration, animationDelay + animationOffset * (float)(this.pageSize - index - 1));
                    }
                }
            }
        }

        /// <summary>
        /// Serialized form of the slide options. The initializers supply the defaults when the
        /// tag's JSON omits a field.
        /// </summary>
        private class LeaderOptions
        {
            public int pageSize = 5;
            public TWAnimationEffect animationEffect = TWAnimationEffect.Bounce;
        }
    }
}
