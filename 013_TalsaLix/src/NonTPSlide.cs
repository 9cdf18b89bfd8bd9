/*
 * Helpers for slides outside the polling types. One wraps a screenshot URL in an info-slide model.
 * The other sums how long the animations started by the current click take in the running slide
 * show.
 */
using System;
using System.Collections.Generic;
using DojoPolling.Models.Questions;
using Microsoft.Office.Interop.PowerPoint;
using NLog;

namespace TalsaLix
{
    static class NonTPSlide
    {
        public static BaseQuestion CreateRWSlide( string screenShotUrl )
        {
            InfoSlide infoSlide = new InfoSlide();
            infoSlide.text = "Slide";
            infoSlide.html = $"<img src='{screenShotUrl}' style='width: 100%;' />";
            infoSlide.files = new List<string> { screenShotUrl };
            return infoSlide;
        }

        public static float AnimationTime(Slide slide)
        {
            float total = 0;
            float max = 0;
            // Returns 0 unless the first slide show window is running or paused. Effects joined by
            // With Previous form a group timed by its longest duration plus delay. An After
            // Previous effect closes the group and adds that time to the total, and an on-click
            // effect or the end of the sequence stops the walk. Effect.Index is 1-based, so
            // seq[Index + 1] is the next effect. Example: A 1s, B with previous 2s, C after
            // previous 0.5s gives 2 + 0.5 = 2.5.
            int clickIndex = ControlModule.powerPointApp.SlideShowWindows[1].View.GetClickIndex();
            if (ControlModule.powerPointApp.SlideShowWindows[1].View.State == PpSlideShowState.ppSlideShowPaused ||
                ControlModule.powerPointApp.SlideShowWindows[1].View.State == PpSlideShowState.ppSlideShowRunning)
            {
                Sequence seq = ControlModule.powerPointApp.SlideShowWindows[1].View.Slide.TimeLine.MainSequence;
                Effect effect = seq.FindFirstAnimationForClick(clickIndex);
                while (effect != null)
                {
                    float time = effect.Timing.Duration + effect.Timing.TriggerDelayTime;
                    if (time > max) { max = time; }
                    if (seq.Count > effect.Index)
                    {
                        if (seq[effect.Index + 1].Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerAfterPrevious)
                        {
                            effect = seq[effect.Index + 1];
                            total += max;
                            max = 0;
                        }
                        else if (seq[effect.Index + 1].Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerWithPrevious)
                        {
                            effect = seq[effect.Index + 1];
                        }
                        else { effect = null; }
                    }
                    else { effect = null; }
                }
            }
            return total + max;
        }
    }
}
