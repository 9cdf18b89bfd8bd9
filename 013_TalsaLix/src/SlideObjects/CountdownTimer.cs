using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PelvoZo;
using TalsaLix.Utilities;

namespace TalsaLix.SlideObjects.CountdownTimer
{
    /// <summary>
    /// A polling countdown: counts the remaining seconds once a second and, at zero, closes the
    /// slide's poll by advancing the show.
    /// </summary>
    internal abstract class TWCountdown : TWSlideObject
    {
        public int countdownTime;

        protected int remaining;
        private SynchronizedTimer timer;

        public bool IsRunning { get; private set; }

        public bool HasStarted { get; private set; }

        protected PollingSlide Slide
        {
            get { return (PollingSlide)parent; }
        }

        public virtual bool AutoStart { get; set; }

        public virtual void SetCountdownTime(int seconds)
        {
            countdownTime = seconds;
            remaining = seconds;
            Draw(seconds);
        }

        public void StartTimer(int seconds)
        {
            if (timer == null)
            {
                timer = new SynchronizedTimer(1000);
                timer.Elapsed += Timer_Elapsed;
            }
            remaining = seconds;
            Draw(remaining);
            IsRunning = true;
            HasStarted = true;
            timer.Start();
            UpdateShowbar();
        }

        /// <summary>
        /// Pauses the countdown; it can be started again.
        /// </summary>
        public void StopTimer()
        {
            timer?.Stop();
            IsRunning = false;
            UpdateShowbar();
        }

        /// <summary>
        /// Ends the countdown (polling has closed).
        /// </summary>
        public void EndTimer()
        {
            StopTimer();
        }

        public void ModifyTime(int seconds)
        {
            remaining = Math.Max(0, remaining + seconds);
            Draw(remaining);
        }

        /// <summary>
        /// Back to the full time, not started.
        /// </summary>
        public void Reset()
        {
            StopTimer();
            HasStarted = false;
            remaining = countdownTime;
            Draw(countdownTime);
        }

        public virtual void Refresh()
        {
            Draw(IsRunning ? remaining : countdownTime);
        }

        public virtual void Recreate()
        {
        }

        public override void Dispose()
        {
            StopTimer();
            base.Dispose();
        }

        protected virtual void Draw(int seconds)
        {
        }

        /// <summary>
        /// Shows the remaining time and the countdown's state on the showbar while this is the
        /// slide being polled.
        /// </summary>
        private void UpdateShowbar()
        {
            if (ControlModule.pollingSlide == Slide)
            {
                ControlModule.showbar?.UpdateCountdownTime(Math.Max(0, remaining));
            }
        }

        private void Timer_Elapsed(object sender, EventArgs e)
        {
            remaining--;
            Draw(Math.Max(0, remaining));
            UpdateShowbar();
            if (remaining <= 0)
            {
                EndTimer();
                if (ControlModule.pollingSlide == Slide)
                {
                    Slide.AdvanceSlide();
                }
            }
        }
    }

    /// <summary>
    /// The countdown shown on the slide: an oval showing the remaining time. It starts with the
    /// poll (AutoStart) or on its own click, and stops when the poll closes.
    /// </summary>
    internal class CircleCountDown : TWCountdown
    {
        public const string shapeName = "TPCountdown";
        internal const string SecondsTag = "TPCountdownSeconds";
        internal const string AutoStartTag = "TPCountdownAutoStart";

        private CircleCountDown(PollingSlide slide, Shape shape)
        {
            parent = slide;
            myShape = shape;
        }

        /// <summary>
        /// Adds the countdown shape to the slide (at the user's saved position, if any). No
        /// options are used.
        /// </summary>
        public static CircleCountDown Create(PollingSlide slide, object options)
        {
            TWSlideObject.Delete(slide, shapeName);
            CircleCountDown countdown = new CircleCountDown(slide, InsertShape(slide));
            countdown.myShape.Tags.Add(AutoStartTag, UserSettings.AutoStartCountdown.ToString());
            int seconds = slide.Question.countdowntime > 0 ? slide.Question.countdowntime : UserSettings.CountdownTime;
            countdown.SetCountdownTime(seconds);
            countdown.SetAnimations();
            slide.countdown = countdown;
            return countdown;
        }

        public static CircleCountDown Load(PollingSlide slide)
        {
            Shape shape = slide.FindShape(shapeName);
            if (shape == null)
            {
                return null;
            }
            CircleCountDown countdown = new CircleCountDown(slide, shape);
            if (!int.TryParse(shape.Tags[SecondsTag], out countdown.countdownTime))
            {
                countdown.countdownTime = slide.Question.countdowntime;
            }
            countdown.remaining = countdown.countdownTime;
            return countdown;
        }

        private static Shape InsertShape(PollingSlide slide)
        {
            float size = 72f;
            float left = slide.PPSlide.Master.Width - size - 18f;
            float top = 18f;
            float width = size;
            float height = size;
            var saved = UserSettings.GetCustomSizePosition(shapeName);
            if (saved != null)
            {
                left = slide.PPSlide.Master.Width * saved.left;
                top = slide.PPSlide.Master.Height * saved.top;
                width = slide.PPSlide.Master.Width * saved.width;
                height = slide.PPSlide.Master.Height * saved.height;
            }
            Shape shape = slide.PPSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, left, top, width, height);
            shape.Name = shapeName;
            shape.Line.Visible = MsoTriState.msoFalse;
            shape.Fill.ForeColor.ObjectThemeColor = MsoThemeColorIndex.msoThemeColorAccent1;
            shape.TextFrame.WordWrap = MsoTriState.msoFalse;
            shape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            shape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorMiddle;
            return shape;
        }

        public override bool AutoStart
        {
            get { return myShape.Tags[AutoStartTag].ToBoolean(); }
            set
            {
                myShape.Tags.Add(AutoStartTag, value.ToString());
                SetAnimations();
            }
        }

        public override void SetCountdownTime(int seconds)
        {
            myShape.Tags.Add(SecondsTag, seconds.ToString());
            base.SetCountdownTime(seconds);
        }

        /// <summary>
        /// Appears (and starts) with the opening of the poll when AutoStart is set, else on its own
        /// click after it; disappears (and stops) with the closing of the poll.
        /// </summary>
        public override void SetAnimations()
        {
            ClearAnimations();
            Effect open = FindEffect(TWPolling.shapeName, MsoTriState.msoFalse, false);
            Effect start = AddAppearAnimation(parent.PPSlide, myShape, MsoAnimEffect.msoAnimEffectAppear,
                AutoStart ? MsoAnimTriggerType.msoAnimTriggerWithPrevious : MsoAnimTriggerType.msoAnimTriggerOnPageClick, 0.5f, 0f);
            if (open != null)
            {
                start.MoveAfter(open);
            }
            Effect close = FindEffect(TWPolling.shapeName, MsoTriState.msoTrue, true);
            Effect end = AddAppearAnimation(parent.PPSlide, myShape, MsoAnimEffect.msoAnimEffectAppear, MsoAnimTriggerType.msoAnimTriggerWithPrevious, 0.5f, 0f);
            end.Exit = MsoTriState.msoTrue;
            if (close != null)
            {
                end.MoveAfter(close);
            }
        }

        /// <summary>
        /// Replaces the shape by a new one at the same place with the same tags.
        /// </summary>
        public override void Recreate()
        {
            Shape oldShape = myShape;
            oldShape.Name = "OldCountdownShape";
            myShape = InsertShape(Slide);
            myShape.Left = oldShape.Left;
            myShape.Top = oldShape.Top;
            myShape.Width = oldShape.Width;
            myShape.Height = oldShape.Height;
            for (int i = 1; i <= oldShape.Tags.Count; i++)
            {
                myShape.Tags.Add(oldShape.Tags.Name(i), oldShape.Tags.Value(i));
            }
            ClearAnimations(parent.PPSlide, oldShape);
            oldShape.Delete();
            Refresh();
            SetAnimations();
        }

        protected override void Draw(int seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(seconds);
            myShape.TextFrame.TextRange.Text = span.Minutes.ToString("0") + ":" + span.Seconds.ToString("00");
            myShape.TextFrame.TextRange.Font.Size = Math.Max(8f, Math.Min(myShape.Width, myShape.Height) / 3f);
        }
    }

    /// <summary>
    /// A countdown with no shape, started from the showbar on a slide without one.
    /// </summary>
    internal class SilentCountdown : TWCountdown
    {
        public static SilentCountdown Create(PollingSlide slide)
        {
            SilentCountdown countdown = new SilentCountdown { parent = slide };
            countdown.countdownTime = UserSettings.CountdownTime;
            return countdown;
        }

        public override void SetAnimations()
        {
        }
    }
}
