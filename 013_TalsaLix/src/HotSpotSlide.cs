/*
 * Builds and maintains a polling slide whose answers are rectangular areas marked on a picture.
 * InsertSlide stores a validated image path in a static field, and CreateSlide(question) passes
 * that path to AddPicture. CreateSlide then sizes and centers the picture and tags the slide with
 * its type and question XML. Each read of the Question getter rebuilds the answer areas from the
 * indicator shapes on the slide and also reloads the cached hotSpotImage, so code that reads
 * Question sees current geometry. The selection handlers keep indicators as unrotated rectangles
 * and move them whenever the image is dragged or resized. When polling opens, the image data is
 * attached to the question before it goes to ControlModule.StartPolling.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ValvoTia;
using ValvoTia.Session;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using PelvoZo;
using BelriDex;
using BelviTroAddin.Utilities.Analytics;
using TalsaLix.Utilities;
using TalsaLix.Slides;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.CountdownTimer;
using Microsoft.Win32;

namespace TalsaLix
{
    class HotSpotSlide : PollingSlide
    {
        /// <summary>
        /// Path.GetTempFileName creates an empty file and returns its path; the suffix is appended
        /// straight onto that returned name.
        /// </summary>
        public static string HotspotStageImage = Path.GetTempFileName() + "jpg";
        /// <summary>
        /// Image path chosen in InsertSlide; it is non-null only while InsertSlide's CreateSlide
        /// call runs, then reset.
        /// </summary>
        private static string stagedImage = null;

        protected TWHotSpotQuestionModel _question;
        /// <summary>
        /// Cached image helper; reassigned on every read of Question and loaded lazily in
        /// HandlePollingOpened, so it can be null before either runs.
        /// </summary>
        private HotSpotImage hotSpotImage;

        public override string SlideTypeIcon
        {
            get { return "\uF649"; }
        }

        public override TWAPollingType PollingType
        {
            get { return TWAPollingType.HOTSPOT; }
        }

        public override string SlideTypeText
        {
            get { return BelriDex.Translations.HotSpot; }
        }

        public override TWResultDisplay ResultDisplay
        {
            // Does nothing when the value is unchanged. HIDE turns showresults off; any other
            // value turns it on, and only DURING_POLLING also turns on live charting. Reading
            // Question reloads hotSpotImage before the null check below, and the change is saved
            // at the end.
            set
            {
                if (ResultDisplay != value)
                {
                    if (value == TWResultDisplay.HIDE)
                    {
                        Question.showresults = false.ToLorvoniaBoolean();
                    }
                    else
                    {
                        Question.showresults = true.ToLorvoniaBoolean();

                        if (value == TWResultDisplay.DURING_POLLING) { liveCharting = true; }
                        else { liveCharting = false; }
                    }
                    if (hotSpotImage != null)
                    {
                        hotSpotImage.SetAnimations();
                    }
                    Save();
                }
            }
        }

        public static void InsertSlide()
        {
            // ValidateImage returns null to reject the file, in which case no slide is created.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Translations.ImageFiles + " (*.bmp;*.jpg;*.gif;*.png;*.jpeg)|*.bmp;*.jpg;*.gif;*.png;*.jpeg";
            dialog.FilterIndex = 1;

            if (dialog.ShowDialog() == true)
            {
                stagedImage = TWHotSpotQuestion.ValidateImage(dialog.FileName);
                if (stagedImage != null)
                {
                    CreateSlide(TPSlideType.HotSpot, null);
                    stagedImage = null;
                }
            }
        }

        public static HotSpotSlide LoadSlide(Slide slide)
        {
            // Returns null for a null slide. An unparsable type tag leaves _slideType at its
            // default; the question XML must load as a hot-spot model or the cast throws.
            if (slide != null)
            {
                HotSpotSlide hsslide = new HotSpotSlide();
                hsslide._slide = slide;
                Enum.TryParse(slide.Tags[SLIDE_TYPE_TAG], out hsslide._slideType);
                hsslide._question = (TWHotSpotQuestionModel)TWQuestionModel.LoadQuestionXML(slide.Tags[QUESTION_DATA_TAG]);
                return hsslide;
            }
            return null;
        }

        public static HotSpotSlide CreateSlide(TWHotSpotQuestionModel question)
        {
            // Returns null without an active presentation. The slide goes after the current one:
            // placeholder 1 becomes the question text and placeholder 2 is deleted. With no
            // question given, a default with placeholder text and correctvalue 1 is used.
            Presentation presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                Slide slide = TWASlide.GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);

                Shape shape = slide.Shapes[1];
                shape.Name = QUESTION_SHAPE;
                if (question == null)
                {
                    question = new TWHotSpotQuestionModel();
                    question.questiontext = Translations.EnterQuestionText;
                    question.correctvalue = 1;
                }
                shape.TextFrame.TextRange.Text = question.questiontext;
                slide.Shapes[2].Delete();

                slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.HotSpot.SaveValue());
                slide.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());

                // Embedded rather than linked, at the picture's native size (-1 width and height).
                Shape imageShape = slide.Shapes.AddPicture(stagedImage, MsoTriState.msoFalse, MsoTriState.msoTrue, 0, 0, -1, -1);

                // imageHeight carries the shape's width and imageWidth its height, and each is
                // written back to the dimension it came from.
                float imageHeight = imageShape.Width;
                float imageWidth = imageShape.Height;

                // Shrinks with aspect ratio kept, first to at most 90% of slide width, then to at
                // most 75% of slide height. The picture is then centered horizontally and within
                // the band from 20% to 95% of slide height. Example on a 960x540 slide with a
                // 1200x600 picture: the width cap gives 864x432, the height cap gives 810x405,
                // Left = (960-810)/2 = 75 and Top = 108 + 0 = 108.
                if (imageHeight > slide.Master.Width * 0.9f)
                {
                    imageWidth *= slide.Master.Width * 0.9f / imageHeight;
                    imageHeight = slide.Master.Width * 0.9f;
                }
                if (imageWidth > slide.Master.Height * 0.75f)
                {
                    imageHeight *= slide.Master.Height * 0.75f / imageWidth;
                    imageWidth = slide.Master.Height * 0.75f;
                }
                imageShape.Width = imageHeight;
                imageShape.Height = imageWidth;
                imageShape.Left = (slide.Master.Width - imageHeight) / 2;
                imageShape.Top = slide.Master.Height * 0.2f + (slide.Master.Height * 0.75f - imageWidth) / 2;
                imageShape.Name = "TWHotSpotImageShape";

                return LoadSlide(slide);
            }
            return null;
        }

        protected override void PostCreateSlide()
        {
            liveCharting = true;
            _slide.Tags.Add(LIVE_CHARTING_TAG, liveCharting.ToString());
            HotSpotImage.Create(this, FindShape("TWHotSpotImageShape"));
            RefreshResults();

            if (UserSettings.ShowCountdownTimer)
            {
                CircleCountDown.Create(this, null);
            }
            AnalyticsModule.SlideInserted(SlideType);
        }

        public override bool CanTransitionResults
        {
            get { return false; }
        }

        public override void ConvertMacSlide(TWPresentation.ConvertData convertData)
        {
            HotSpotImage hsi = HotSpotImage.Load(this);
            if (hsi != null) { hsi.SetAnimations(); }
            foreach (Shape shape in PPConvenience.FindAllShapeStartsWith(PPSlide, "TWHSIShape_"))
            {
                HotSpotIndicator.Load(this, shape).SetAnimations();
            }
            base.ConvertMacSlide(convertData);
        }

        internal override TWResults DefaultResults
        {
            get
            {
                // Placeholder results of one Correct and one Incorrect response, flagged as
                // Defaults; a new object is built on each read.
                return new TWResults
                {
                    responseCount = 2,
                    results = { new TWResults.TWResult("Correct", null, 1), new TWResults.TWResult("Incorrect", null, 1) },
                    Defaults = true
                };
            }
        }

        internal override TWQuestionModel Question
        {
            // Areas stay empty unless both the TWHotSpotShape image and at least one indicator
            // exist. Otherwise every indicator goes into a single group as a rectangle relative to
            // the image. Example: an image at Left 100, Width 400 and an indicator at Left 200,
            // Width 100 give x 0.25 and width 0.25.
            get
            {
                Shape imageShape = FindShape("TWHotSpotShape");
                hotSpotImage = HotSpotImage.Load(this);
                List<Shape> shapes = PPConvenience.FindAllShapeStartsWith(PPSlide, "TWHSIShape_");
                _question.areas.group.Clear();
                if (imageShape != null && shapes.Count > 0)
                {
                    _question.areas.group.Add(new TWHotSpotQuestionModel.HotSpotGroup());
                    foreach (Shape shape in shapes)
                    {
                        TWHotSpotQuestionModel.HotSpotRectangle area = new TWHotSpotQuestionModel.HotSpotRectangle(
                            new RectangleF(
                                (shape.Left - imageShape.Left) / imageShape.Width,
                                (shape.Top - imageShape.Top) / imageShape.Height,
                                shape.Width / imageShape.Width,
                                shape.Height / imageShape.Height
                                ));
                        _question.areas.group[0].Add(area);
                    }
                }
                return _question;
            }
        }

        public override void HandleWindowSelectionChange(Selection sel)
        {
            // For each selected indicator, its fade effect is moved to the front of the main
            // sequence. If that effect is missing, all of the indicator's animations are recreated
            // instead.
            if (sel != null && sel.Type == PpSelectionType.ppSelectionShapes && sel.ShapeRange != null)
            {
                foreach (Shape shape in sel.ShapeRange)
                {
                    if (shape.Name.StartsWith("TWHSIShape_"))
                    {
                        HotSpotIndicator indicator = HotSpotIndicator.Load(this, shape);
                        Effect fadeEffect = indicator.FindEffectForShape(MsoTriState.msoFalse, false);
                        if (fadeEffect == null)
                        {
                            indicator.SetAnimations();
                        }
                        else
                        {
                            fadeEffect.MoveTo(1);
                        }
                    }
                }
            }
            base.HandleWindowSelectionChange(sel);
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData lastSelected, bool selectionChanged)
        {
            // An invalid slide may already have been demoted by ValidateSlide, so nothing else
            // runs.
            if (!ValidateSlide())
            {
                return;
            }

            InternalProcessLastSelectionData(lastSelected, selectionChanged);

            bool resetPickIndicator = false;
            if (lastSelected != null)
            {
                // Requires at least one shape name, and only the first is checked. Indicators are
                // forced back to unrotated rectangles because Question stores areas as
                // axis-aligned rectangles taken from Left, Top, Width and Height.
                if (lastSelected.ShapeNames[0].StartsWith("TWHSIShape_"))
                {
                    Shape shape = FindShape(lastSelected.ShapeNames[0]);
                    if (shape != null)
                    {
                        if (shape.Rotation != 0) { shape.Rotation = 0; }
                        if (shape.AutoShapeType != MsoAutoShapeType.msoShapeRectangle) { shape.AutoShapeType = MsoAutoShapeType.msoShapeRectangle; }
                    }
                }
                if (lastSelected.ShapeNames[0] == "TWHotSpotShape")
                {
                    Shape shape = FindShape(lastSelected.ShapeNames[0]);
                    if (shape != null)
                    {
                        if (shape.Rotation != 0) { shape.Rotation = 0; }
                        // Indicators follow the image only when it moved or changed size since the
                        // recorded selection.
                        if (lastSelected.ShapeLocation != new PointF(shape.Left, shape.Top) || lastSelected.ShapeSize != new PointF(shape.Width, shape.Height))
                        {
                            AdjustHotSpotIndicators(shape, lastSelected);
                        }
                    }
                }
                if (resetPickIndicator || _isDirty)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Keeps each indicator at the same place on the image. Its offset from the image's old
        /// top-left and its size are both scaled by the image's size change, and the final Left and
        /// Top come from that scaled offset. Example: the image goes from (100,100) 400x300 to
        /// (150,100) 800x300, so an indicator at (200,150), 50 wide, ends at (350,150), 100 wide.
        /// </summary>
        private void AdjustHotSpotIndicators(Shape hsShape, ControlModule.LastSelectionData lastSelected)
        {
            foreach (Shape shape in PPConvenience.FindAllShapeStartsWith(PPSlide, "TWHSIShape_"))
            {
                PointF diff = new PointF(shape.Left - lastSelected.ShapeLocation.X, shape.Top - lastSelected.ShapeLocation.Y);
                shape.Left += hsShape.Left - lastSelected.ShapeLocation.X;
                shape.Top = shape.Top + hsShape.Top - lastSelected.ShapeLocation.Y;
                shape.Width *= hsShape.Width / lastSelected.ShapeSize.X;
                shape.Left = hsShape.Left + diff.X * hsShape.Width / lastSelected.ShapeSize.X;
                shape.Height *= hsShape.Height / lastSelected.ShapeSize.Y;
                shape.Top = hsShape.Top + diff.Y * hsShape.Height / lastSelected.ShapeSize.Y;
            }
            // Records the image's new geometry so the next check finds no change and indicators
            // are not shifted twice.
            lastSelected.ShapeLocation.X = hsShape.Left;
            lastSelected.ShapeLocation.Y = hsShape.Top;
            lastSelected.ShapeSize.X = hsShape.Width;
            lastSelected.ShapeSize.Y = hsShape.Height;

        }

        internal override void HandlePollingOpened()
        {
            // The image data is set on the question before StartPolling so it travels with the
            // question passed there.
            ClearResults();
            if (hotSpotImage == null)
            {
                Shape imageShape = FindShape("TWHotSpotShape");
                hotSpotImage = HotSpotImage.Load(this);
            }
            if (hotSpotImage != null)
            {
                _question.imageData = hotSpotImage.FetchImageData();
            }

            ControlModule.StartPolling(this, _question);

            if (Countdown != null) { Countdown.Reset(); }
        }

        protected override void InternalShowResults(TWResults results)
        {
            if (hotSpotImage != null) { hotSpotImage.ShowPlots(results, _question); }
        }

        internal override bool HandleNextSlide()
        {
            ControlModule.showbar.Show();
            // Stored results for this slide are reused only while their dataset is active.
            // Otherwise the cached results, plots and chart are cleared.
            ValvoTia.Results.ResultDataset dataset = ValvoTia.Results.ResultStorage.FindResults(PPSlide.SlideID);
            if (dataset != null && dataset.isActive)
            {
                lastResults = dataset.results;
            }
            else
            {
                lastResults = null;
                DefaultResults.Clear();
                if (hotSpotImage != null) { hotSpotImage.Clear(); }
                if (chart != null) { chart.Clear(); }
            }

            if (Countdown != null)
            {
                Countdown.SetCountdownTime(Countdown.countdownTime);
            }
            return true;
        }

        public override int LivePollingInterval
        {
            get { return 2000; }
        }

        public override bool ShowCorrectAnswers
        {
            get
            {
                return _question.showCorrectAnswerAreas.ToBoolean();
            }
            set
            {
                _question.showCorrectAnswerAreas = value.ToLorvoniaBoolean();
                Save();
            }
        }

        internal void AddIndicator()
        {
            HotSpotIndicator.Create(this);
        }

        internal void ClearIndicators()
        {
            // Removes every indicator, after which Question yields no areas until new ones are
            // added.
            foreach (Shape shape in PPConvenience.FindAllShapeStartsWith(_slide, "TWHSIShape_"))
            {
                shape.Delete();
            }
        }

        public override bool ValidateSlide()
        {
            // A slide that passes the base checks but has no TWHotSpotShape image is demoted and
            // reported invalid.
            if (base.ValidateSlide())
            {
                if (FindShape("TWHotSpotShape") == null)
                {
                    DemoteSlide();
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
