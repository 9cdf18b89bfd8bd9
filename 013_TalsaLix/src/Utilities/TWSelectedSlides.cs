/*
 * Keeps the set of currently selected slides and presents their settings as one combined value per
 * setting. AddSlide sorts each slide into a list for its kind, adds it to the full list, and, for
 * polling slides, adds it to a lookup keyed by slide ID. Each property getter walks the lists that
 * apply to it and returns the value they all share, or null when they disagree or none apply. A
 * setter given a value writes it to every slide it applies to while Update notices are held back,
 * then raises at most one Update at the end. ClearSlides empties every list and the lookup before
 * a new selection is built.
 */
using TalsaLix.Slides;
using Microsoft.Office.Interop.PowerPoint;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ValvoTia.ZenriVex.Models;

namespace TalsaLix.Utilities
{
    using TalsaLix.TWCharts;
    using System;
    using System.Runtime.CompilerServices;
    using ValvoTia;
    using PelvoZo;

    internal class TWSelectedSlides
    {
        public TWSelectedSlides()
        {
        }

        /// <summary>
        /// Raised with this object as sender and null event arguments, either directly by
        /// TWSelectedSlides_Update or once by ReleaseUpdate after a held-back batch.
        /// </summary>
        internal event EventHandler Update;

        /// <summary>
        /// True only when more than one slide is selected and no single per-kind list holds them
        /// all; for example 2 multiple-choice plus 1 short-answer slide gives 3 against 2 and 1, so
        /// true, while 3 multiple-choice slides give false.
        /// </summary>
        public bool MultipleSlideTypes
        {
            get
            {
                return (allSlides.Count > 1)
                      && ((allSlides.Count != multipleChoiceSlides.Count)
                          && (allSlides.Count != shortAnswerSlides.Count)
                          && (allSlides.Count != numericResponseSlides.Count)
                          && (allSlides.Count != wordCloudSlides.Count)
                          && (allSlides.Count != hotSpotSlides.Count)
                          && (allSlides.Count != joinSlides.Count)
                          && (allSlides.Count != leaderSlides.Count));
            }
        }

        /// <summary>
        /// Empty when nothing is selected, the slide's own type text for a single slide, and the
        /// translated multiple-settings text for two or more.
        /// </summary>
        public string Title
        {
            get
            {
                string title = Translations.MultipleSlideSettings;
                if (allSlides.Count == 0)
                    title = "";
                else if (allSlides.Count == 1)
                    title = allSlides[0].SlideTypeText;
                return title;
            }
        }
        /// <summary>
        /// Multiple-choice slides that use advanced points are skipped. The first remaining slide
        /// sets the candidate value and any later mismatch returns null at once, so slides scoring
        /// 10, 10 give 10, slides scoring 10, 5 give null, and a selection with no qualifying slide
        /// also gives null.
        /// </summary>
        public double? CorrectPoints
        {
            get
            {
                double? points = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.PollingType == ValvoTia.TWAPollingType.MULTIPLE_CHOICE)
                    {
                        {
                            if (((MultipleChoiceSlide)slide).UseAdvancedPoints)
                                continue;
                        }
                    }
                    if (!points.HasValue)
                        points = slide.CorrectPoints;
                    else if (points != slide.CorrectPoints)
                        return null;
                }
                return points;
            }
            // A null value changes nothing, so writing back the null a mixed getter returned
            // leaves every slide as it was. Advanced-points multiple-choice slides are skipped
            // here too, matching the getter.
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                    {
                        if (pollingSlide.PollingType == ValvoTia.TWAPollingType.MULTIPLE_CHOICE)
                        {
                            if (((MultipleChoiceSlide)pollingSlide).UseAdvancedPoints)
                                continue;
                        }
                        pollingSlide.CorrectPoints = value.Value;
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Works like CorrectPoints but on the incorrect score, with the same advanced-points
        /// exclusion when reading and writing.
        /// </summary>
        public double? IncorrectPoints
        {
            get
            {
                double? points = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.PollingType == ValvoTia.TWAPollingType.MULTIPLE_CHOICE)
                    {
                        if (((MultipleChoiceSlide)slide).UseAdvancedPoints)
                            continue;
                    }
                    if (!points.HasValue)
                        points = slide.IncorrectPoints;
                    else if (points != slide.IncorrectPoints)
                        return null;
                }
                return points;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                    {
                        if (pollingSlide.PollingType == ValvoTia.TWAPollingType.MULTIPLE_CHOICE)
                        {
                            if (((MultipleChoiceSlide)pollingSlide).UseAdvancedPoints)
                                continue;
                        }
                        pollingSlide.IncorrectPoints = value.Value;
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Every polling slide counts here, whatever its kind. For example, one slide with the
        /// timer on and one with it off gives null, and a selection with no polling slides also
        /// gives null.
        /// </summary>
        public bool? UseCountdownTimer
        {
            get
            {
                bool? countdownTimer = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (!countdownTimer.HasValue)
                        countdownTimer = slide.UseCountdownTimer;
                    else if (countdownTimer != slide.UseCountdownTimer)
                        return null;
                }
                return countdownTimer;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                        pollingSlide.UseCountdownTimer = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        public bool? ShowCorrectAnswers
        {
            get
            {
                bool? a = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (!a.HasValue)
                        a = slide.ShowCorrectAnswers;
                    else if (a != slide.ShowCorrectAnswers)
                        return null;
                }
                return a;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                        pollingSlide.ShowCorrectAnswers = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Only multiple-choice slides are read and written, so a selection without them yields
        /// null and a set does nothing.
        /// </summary>
        public bool? IsMultipleResponse
        {
            get
            {
                bool? answer = null;
                foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                {
                    if (!answer.HasValue)
                        answer = multipleChoiceSlide.IsMultipleResponse;
                    else if (answer != multipleChoiceSlide.IsMultipleResponse)
                        return null;
                }
                return answer;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                        multipleChoiceSlide.IsMultipleResponse = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        public bool? Anonymous
        {
            get
            {
                bool? a = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (!a.HasValue)
                        a = slide.Anonymous;
                    else if (a != slide.Anonymous)
                        return null;
                }
                return a;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                        pollingSlide.Anonymous = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// The getter reads only multiple-choice slides that have a chart, while the setter writes
        /// to every multiple-choice slide, whether or not it has a chart.
        /// </summary>
        public bool? UseBulletsOnChart
        {
            get
            {
                bool? answer = null;
                foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                {
                    if (multipleChoiceSlide.chart != null)
                    {
                        if (!answer.HasValue)
                            answer = multipleChoiceSlide.UseBulletsOnChart;
                        else if (answer != multipleChoiceSlide.UseBulletsOnChart)
                            return null;
                    }
                }
                return answer;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                        multipleChoiceSlide.UseBulletsOnChart = value.Value;
                    ReleaseUpdate();
                }
            }
        }
        /// <summary>
        /// One accumulator is shared across short-answer, word-cloud and multiple-choice slides in
        /// that order, so a mismatch between slides of different kinds also returns null. The
        /// setter writes all three kinds.
        /// </summary>
        public bool? RequireAllCorrect
        {
            get
            {
                bool? correct = null;
                foreach (ShortAnswerSlide shortAnswerSlide in shortAnswerSlides)
                {
                    if (!correct.HasValue)
                        correct = shortAnswerSlide.RequireAllCorrect;
                    else if (correct != shortAnswerSlide.RequireAllCorrect)
                        return null;
                }
                foreach (WordCloudSlide multipleChoiceSlide in wordCloudSlides)
                {
                    if (!correct.HasValue)
                        correct = multipleChoiceSlide.RequireAllCorrect;
                    else if (correct != multipleChoiceSlide.RequireAllCorrect)
                        return null;
                }
                foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                {
                    if (!correct.HasValue)
                        correct = multipleChoiceSlide.RequireAllCorrect;
                    else if (correct != multipleChoiceSlide.RequireAllCorrect)
                        return null;
                }
                return correct;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                        multipleChoiceSlide.RequireAllCorrect = value.Value;
                    foreach (ShortAnswerSlide shortAnswerSlide in shortAnswerSlides)
                        shortAnswerSlide.RequireAllCorrect = value.Value;
                    foreach (var wordCloudSlide in wordCloudSlides)
                        wordCloudSlide.RequireAllCorrect = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// True as soon as any polling slide supports the first-response option, so callers can
        /// decide whether to offer FirstResponseOnly at all.
        /// </summary>
        public bool ShowFirstResponseOnly
        {
            get
            {
                foreach (PollingSlide slide in pollingSlides)
                    if (slide.SupportsFirstResponse)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Only slides that support the first-response option are read or written; the others
        /// neither make the getter return null nor receive the value.
        /// </summary>
        public bool? FirstResponseOnly
        {
            get
            {
                bool? a = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.SupportsFirstResponse)
                    {
                        if (!a.HasValue)
                            a = slide.FirstResponseOnly;
                        else if (a != slide.FirstResponseOnly)
                            return null;
                    }
                }
                return a;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                    {
                        if (pollingSlide.SupportsFirstResponse)
                            pollingSlide.FirstResponseOnly = value.Value;
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Covers short-answer and word-cloud slides only. Multiple-choice slides are left out
        /// here, unlike in RequireAllCorrect.
        /// </summary>
        public bool? CaseSensitive
        {
            get
            {
                bool? correct = null;
                foreach (ShortAnswerSlide shortAnswerSlide in shortAnswerSlides)
                {
                    if (!correct.HasValue)
                        correct = shortAnswerSlide.CaseSensitive;
                    else if (correct != shortAnswerSlide.CaseSensitive)
                        return null;
                }
                foreach (WordCloudSlide multipleChoiceSlide in wordCloudSlides)
                {
                    if (!correct.HasValue)
                        correct = multipleChoiceSlide.CaseSensitive;
                    else if (correct != multipleChoiceSlide.CaseSensitive)
                        return null;
                }
                return correct;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (ShortAnswerSlide shortAnswerSlide in shortAnswerSlides)
                        shortAnswerSlide.CaseSensitive = value.Value;
                    foreach (WordCloudSlide shortAnswerSlide in wordCloudSlides)
                        shortAnswerSlide.CaseSensitive = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Compares every polling slide's countdown length; for example 30 and 60 give null, and
        /// two slides at 30 give 30.
        /// </summary>
        public int? CountdownTime
        {
            get
            {
                int? a = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (!a.HasValue)
                        a = slide.CountdownTime;
                    else if (a != slide.CountdownTime)
                        return null;
                }
                return a;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                        pollingSlide.CountdownTime = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Only slides that have a Countdown object take part. A mismatch returns null before the
        /// fallback is reached.
        /// </summary>
        public bool? AutoStartCountdown
        {
            get
            {
                bool? countdownAutoStart = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.Countdown != null)
                    {
                        if (!countdownAutoStart.HasValue)
                            countdownAutoStart = slide.Countdown.AutoStart;
                        else if (countdownAutoStart != slide.Countdown.AutoStart)
                            return null;
                    }
                }
                // When no selected slide has a countdown, the user's default is shown instead of
                // null, so this getter yields null only for a mixed selection.
                if (!countdownAutoStart.HasValue)
                    countdownAutoStart = UserSettings.AutoStartCountdown;
                return countdownAutoStart;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                    {
                        if (pollingSlide.Countdown != null)
                            pollingSlide.Countdown.AutoStart = value.Value;
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Reads and writes the result display of every polling slide, with the same
        /// null-on-mismatch rule as the other getters.
        /// </summary>
        public TWResultDisplay? ResultDisplay
        {
            get
            {
                TWResultDisplay? display = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (!display.HasValue)
                        display = slide.ResultDisplay;
                    else if (display != slide.ResultDisplay)
                        return null;
                }
                return display;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                        pollingSlide.ResultDisplay = value.Value;
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Only multiple-choice slides carry a bullet style, so this is null when none are
        /// selected.
        /// </summary>
        public TWBulletStyle? BulletStyle
        {
            get
            {
                TWBulletStyle? style = null;
                foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                {
                    if (!style.HasValue)
                        style = multipleChoiceSlide.BulletStyle;
                    else if (style != multipleChoiceSlide.BulletStyle)
                        return null;
                }
                return style;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (MultipleChoiceSlide multipleChoiceSlide in multipleChoiceSlides)
                        multipleChoiceSlide.BulletStyle = value.GetValueOrDefault(TWBulletStyle.Alpha_Upper);
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Adds a chart to each polling slide that lacks one. Slides that already have a chart are
        /// left as they are, and any Update their changes cause is sent once at the end.
        /// </summary>
        public void InsertChart()
        {
            SuppressUpdate();
            foreach (PollingSlide slide in pollingSlides)
            {
                if (slide.chart == null)
                {
                    // Only the WordCloudSlideV2 slide type gets a word-cloud chart; every other
                    // polling slide gets a vertical chart.
                    if (slide.SlideType == TPSlideType.WordCloudSlideV2)
                    {
                        TWChart.AddChart(slide, TWChartType.WORDCLOUD);
                    }
                    else
                    {
                        TWChart.AddChart(slide, TWChartType.VERTICAL);
                    }
                }
            }
            ReleaseUpdate();
        }

        /// <summary>
        /// Read from multiple-choice slides with a chart only. Slides without a chart are ignored
        /// by both getter and setter, so setting a type never creates a chart.
        /// </summary>
        public TWChartType? ChartType
        {
            get
            {
                TWChartType? chartType = null;
                foreach (MultipleChoiceSlide slide in multipleChoiceSlides)
                {
                    if (slide.chart != null)
                    {
                        if (!chartType.HasValue)
                            chartType = slide.ChartType;
                        else if (chartType != slide.ChartType)
                            return null;
                    }
                }
                return chartType;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (MultipleChoiceSlide slide in multipleChoiceSlides)
                    {
                        if (slide.chart != null)
                        {
                            if (slide.ChartType != value)
                            {
                                // Changing the type goes through TWChart.AddChart with the new
                                // type. The call runs only when the type differs, so slides
                                // already showing that type are not touched.
                                TWChart.AddChart(slide, value.GetValueOrDefault());
                            }
                        }
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Word-cloud polling slides and slides without a chart are left out of the comparison, so
        /// a word-cloud slide never makes this getter return null.
        /// </summary>
        public ChartValueFormat? ChartValue
        {
            get
            {
                ChartValueFormat? chartValue = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.chart != null && slide.PollingType != TWAPollingType.WORDCLOUD)
                    {
                        if (!chartValue.HasValue)
                            chartValue = slide.ChartValue;
                        else if (chartValue != slide.ChartValue)
                            return null;
                    }
                }
                return chartValue;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    // Unlike the getter, the setter writes every polling slide whose value
                    // differs, including word-cloud slides and slides without a chart.
                    foreach (PollingSlide pollingSlide in pollingSlides)
                    {
                        if (pollingSlide.ChartValue != value.GetValueOrDefault())
                            pollingSlide.ChartValue = value.GetValueOrDefault();
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// The getter compares only charted slides; the setter assigns the new color type to every
        /// polling slide whose type differs, charted or not.
        /// </summary>
        public TWColorType? ChartColors
        {
            get
            {
                TWColorType? chartColor = null;
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.chart != null)
                    {
                        if (!chartColor.HasValue)
                            chartColor = slide.ChartColorType;
                        else if (chartColor != slide.ChartColorType)
                            return null;
                    }
                }
                return chartColor;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (PollingSlide pollingSlide in pollingSlides)
                    {
                        if (pollingSlide.ChartColorType != value)
                            pollingSlide.ChartColorType = value.GetValueOrDefault();
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// True when at least one selected leader slide allows its display count to change, which
        /// gates ItemDisplayCount.
        /// </summary>
        public bool CanChangeDisplayCount
        {
            get
            {
                foreach (DojoLeaderSlide slide in leaderSlides)
                    if (slide.CanChangeDisplayCount)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Uses PageSize from the leader slides that allow a change; the others are ignored when
        /// reading and writing.
        /// </summary>
        public int? ItemDisplayCount
        {
            get
            {
                int? a = null;
                foreach (DojoLeaderSlide slide in leaderSlides)
                {
                    if (slide.CanChangeDisplayCount)
                    {
                        if (!a.HasValue)
                            a = slide.PageSize;
                        else if (a != slide.PageSize)
                            return null;
                    }
                }
                return a;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (DojoLeaderSlide dojoLeaderSlide in leaderSlides)
                    {
                        // Compares before assigning, so a slide already at the requested size is
                        // not written. The fallback of 5 only applies if the value were null,
                        // which the HasValue guard above rules out.
                        if (dojoLeaderSlide.CanChangeDisplayCount && dojoLeaderSlide.PageSize != value.GetValueOrDefault(5))
                            dojoLeaderSlide.PageSize = value.GetValueOrDefault(5);
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Covers every leader slide; for example Bounce on two slides gives Bounce, and Bounce
        /// with any other effect gives null.
        /// </summary>
        public TalsaLix.Enums.TWAnimationEffect? LeaderAnimationEffect
        {
            get
            {
                TalsaLix.Enums.TWAnimationEffect? effect = null;
                foreach (DojoLeaderSlide leaderSlide in leaderSlides)
                {
                    if (!effect.HasValue)
                        effect = leaderSlide.AnimEffect;
                    else if (effect != leaderSlide.AnimEffect)
                        return null;
                }
                return effect;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (DojoLeaderSlide dojoLeaderSlide in leaderSlides)
                    {
                        dojoLeaderSlide.AnimEffect = value.GetValueOrDefault(TalsaLix.Enums.TWAnimationEffect.Bounce);
                    }
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// True when any polling slide uses the defined color type, whether or not it has a chart.
        /// </summary>
        public bool HasDefinedColors
        {
            get
            {
                foreach (PollingSlide slide in pollingSlides)
                    if (slide.ChartColorType == TWColorType.DEFINED)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// True when at least one slide has a chart that is not aligned with its answers.
        /// </summary>
        public bool HasChartLabels
        {
            get
            {
                foreach (PollingSlide slide in pollingSlides)
                {
                    if ((slide.chart != null) && (!slide.chart.IsAnswerAligned))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds an 11-slot list from every charted slide. The first charted slide fills each
        /// slot, and a later slide whose color differs clears that slot to null. With no charted
        /// slides, the list is empty.
        /// </summary>
        public List<Color?> DefinedColors
        {
            get
            {
                List<Color?> returnColors = new List<Color?>();
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.chart != null)
                    {
                        Color c;
                        for (int i = 0; i < 11; i++)
                        {
                            c = slide.chart.DefinedColors[i];
                            if (returnColors.Count <= i)
                                returnColors.Add(c);
                            else
                            {
                                // A slot already cleared to null stays null. For example red, then
                                // blue, then red leaves null, because the third slide is never
                                // compared.
                                if (returnColors[i].HasValue)
                                {
                                    if (returnColors[i] != c)
                                        returnColors[i] = null;
                                }
                            }
                        }
                    }
                }
                return returnColors;
            }
            // Reads value[0] through value[10] for every charted slide, so the list needs at least
            // 11 entries whenever a charted slide is selected. A null entry keeps each slide's own
            // color in that slot. This setter does not hold back or raise Update.
            set
            {
                foreach (PollingSlide slide in pollingSlides)
                {
                    if (slide.chart != null)
                    {
                        for (int i = 0; i < 11; i++)
                        {
                            if (value[i].HasValue)
                                slide.chart.DefinedColors[i] = value[i].GetValueOrDefault();
                        }
                        // Save runs after all 11 slots are assigned, so each chart is saved once
                        // with its full set of colors.
                        slide.chart.Save();
                    }
                    // Results are refreshed for every polling slide, including those without a
                    // chart, whose colors were not changed.
                    slide.RefreshResults();
                }
            }
        }

        /// <summary>
        /// The join-slide settings here and in the next two properties read and write join slides
        /// only, with the usual null-on-mismatch rule.
        /// </summary>
        public bool? ShowJoinCode
        {
            get
            {
                bool? currentValue = null;
                foreach (JoinSlide slide in joinSlides)
                {
                    if (!currentValue.HasValue)
                        currentValue = slide.ShowJoinCode;
                    else if (currentValue != slide.ShowJoinCode)
                        return null;
                }
                return currentValue;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (JoinSlide slide in joinSlides)
                        slide.ShowJoinCode = value.GetValueOrDefault();
                    ReleaseUpdate();
                }
            }
        }

        public bool? ShowQRCode
        {
            get
            {
                bool? currentValue = null;
                foreach (JoinSlide slide in joinSlides)
                {
                    if (!currentValue.HasValue)
                        currentValue = slide.ShowQRCode;
                    else if (currentValue != slide.ShowQRCode)
                        return null;
                }
                return currentValue;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (JoinSlide slide in joinSlides)
                        slide.ShowQRCode = value.GetValueOrDefault();
                    ReleaseUpdate();
                }
            }
        }

        public bool? ShowChannels
        {
            get
            {
                bool? currentValue = null;
                foreach (JoinSlide slide in joinSlides)
                {
                    if (!currentValue.HasValue)
                        currentValue = slide.ShowChannels;
                    else if (currentValue != slide.ShowChannels)
                        return null;
                }
                return currentValue;
            }
            set
            {
                if (value.HasValue)
                {
                    SuppressUpdate();
                    foreach (JoinSlide slide in joinSlides)
                        slide.ShowChannels = value.GetValueOrDefault();
                    ReleaseUpdate();
                }
            }
        }

        /// <summary>
        /// Turns every selected word-cloud slide into a short-answer slide and swaps the new slide
        /// into the selection in place of the old one. Updates are held back throughout and
        /// released as one Update at the end.
        /// </summary>
        internal void ConvertToShortAnswer()
        {
            #region convert all slides silently without undo
            if (wordCloudSlides.Count > 0)
            {
                SuppressUpdate();
                // The loop always takes item 0 and removes it, so it ends once no word-cloud slide
                // remains. This relies on AddSlide filing each converted slide under another list.
                while (wordCloudSlides.Count > 0)
                {
                    WordCloudSlide slide = wordCloudSlides[0];
                    ShortAnswerSlide sas = slide.ConvertToShortAnswer();
                    wordCloudSlides.RemoveAt(0);
                    // The old slide is removed from the polling list, the lookup and the full list
                    // before AddSlide runs. If the new slide has the same slide ID, AddSlide's
                    // duplicate check would otherwise reject it.
                    pollingSlides.Remove(slide);
                    pollingSlideLookup.Remove(slide.PPSlide.SlideID);
                    allSlides.Remove(slide);
                    AddSlide(sas);
                    // Keeps the presentation's current edit slide on the new object when the
                    // converted slide was the one being edited.
                    if (ControlModule._activePresentation.CurrentEditSlide == slide)
                        ControlModule._activePresentation.CurrentEditSlide = sas;
                }
                // Called while updates are held back, so it only sets caughtUpdate. ReleaseUpdate
                // therefore raises exactly one Update even if no slide raised its own.
                TWSelectedSlides_Update(null, null);
                ReleaseUpdate();
            }
            #endregion
        }

        /// <summary>
        /// Mirror of ConvertToShortAnswer: each selected short-answer slide is converted to a
        /// word-cloud slide and replaces the old slide in every list, the lookup and the current
        /// edit slide.
        /// </summary>
        internal void ConvertToWordCloud()
        {
            #region convert all slides silently without undo
            if (shortAnswerSlides.Count > 0)
            {

                SuppressUpdate();
                while (shortAnswerSlides.Count > 0)
                {
                    ShortAnswerSlide slide = shortAnswerSlides[0];
                    WordCloudSlide sas = slide.ConvertToWordCloud();
                    shortAnswerSlides.RemoveAt(0);
                    pollingSlides.Remove(slide);
                    pollingSlideLookup.Remove(slide.PPSlide.SlideID);
                    allSlides.Remove(slide);
                    AddSlide(sas);
                    if (ControlModule._activePresentation.CurrentEditSlide == slide)
                        ControlModule._activePresentation.CurrentEditSlide = sas;
                }
                TWSelectedSlides_Update(null, null);
                ReleaseUpdate();
            }
            #endregion
        }

        /// <summary>
        /// This and the following Solo properties return a slide only when the whole selection is
        /// that single slide of the given kind; otherwise they return null.
        /// </summary>
        public MultipleChoiceSlide SoloMultipleChoiceSlide
        {
            get
            {
                MultipleChoiceSlide slide = null;
                if ((allSlides.Count == 1) && (multipleChoiceSlides.Count == 1))
                    slide = multipleChoiceSlides[0];
                return slide;
            }
        }

        public ShortAnswerSlide SoloShortAnswerSlide
        {
            get
            {
                ShortAnswerSlide slide = null;
                if ((allSlides.Count == 1) && (shortAnswerSlides.Count == 1))
                    slide = shortAnswerSlides[0];
                return slide;
            }
        }

        /// <summary>
        /// Returns the single selected word-cloud slide, typed as ShortAnswerSlide.
        /// </summary>
        public ShortAnswerSlide SoloWordCloudSlide
        {
            get
            {
                ShortAnswerSlide slide = null;
                if ((allSlides.Count == 1) && (wordCloudSlides.Count == 1))
                    slide = wordCloudSlides[0];
                return slide;
            }
        }

        public NumericResponseSlide SoloNumericResponseSlide
        {
            get
            {
                NumericResponseSlide slide = null;
                if ((allSlides.Count == 1) && (numericResponseSlides.Count == 1))
                    slide = numericResponseSlides[0];
                return slide;
            }
        }

        public HotSpotSlide SoloHotSpotSlide
        {
            get
            {
                HotSpotSlide slide = null;
                if ((allSlides.Count == 1) && (hotSpotSlides.Count == 1))
                    slide = hotSpotSlides[0];
                return slide;
            }
        }

        public DojoLeaderSlide SoloLeaderSlide
        {
            get
            {
                DojoLeaderSlide slide = null;
                if ((allSlides.Count == 1) && (leaderSlides.Count == 1))
                    slide = leaderSlides[0];
                return slide;
            }
        }

        /// <summary>
        /// Checks the slide type of the only selected slide instead of joinSlides, then casts it to
        /// JoinSlide.
        /// </summary>
        public JoinSlide SoloJoinSlide
        {
            get
            {
                JoinSlide slide = null;
                if ((allSlides.Count == 1) && (allSlides[0].SlideType == TPSlideType.JoinSlide))
                    return (JoinSlide)allSlides[0];
                return slide;
            }
        }

        /// <summary>
        /// Files a slide into its per-kind list, the full list and, for polling slides, the lookup.
        /// Null input and slide types that are neither polling, leader nor join slides are not
        /// added anywhere.
        /// </summary>
        internal void AddSlide(TWASlide slide)
        {
            if (slide != null)
            {
                if (slide.SlideType.DoesSupportPolling())
                {
                    PollingSlide pollingSlide = (PollingSlide)slide;
                    // A polling slide whose slide ID is already in the lookup is skipped entirely,
                    // including IDs cached earlier by LoadPollingSlide. A repeated add therefore
                    // cannot put the same slide in the lists twice.
                    if (!pollingSlideLookup.ContainsKey(pollingSlide.PPSlide.SlideID))
                    {
                        #region Add polling slide
                        // A polling type not handled here still goes into pollingSlides and
                        // allSlides, so it takes part in the shared polling settings but in no
                        // per-kind property.
                        switch (pollingSlide.PollingType)
                        {
                            case TWAPollingType.MULTIPLE_CHOICE:
                                multipleChoiceSlides.Add((MultipleChoiceSlide)pollingSlide);
                                break;
                            case TWAPollingType.SHORT_ANSWER:
                                shortAnswerSlides.Add((ShortAnswerSlide)pollingSlide);
                                break;
                            case TWAPollingType.WORDCLOUD:
                                wordCloudSlides.Add((WordCloudSlide)pollingSlide);
                                break;
                            case TWAPollingType.NUMERIC_RESPONSE:
                                numericResponseSlides.Add((NumericResponseSlide)pollingSlide);
                                break;
                            case TWAPollingType.HOTSPOT:
                                hotSpotSlides.Add((HotSpotSlide)pollingSlide);
                                break;
                        }
                        pollingSlides.Add(pollingSlide);
                        allSlides.Add(slide);
                        pollingSlideLookup.Add(pollingSlide.PPSlide.SlideID, pollingSlide);
                        #endregion
                    }
                }
                else
                    if (slide is DojoLeaderSlide)
                {
                    // Leader and join slides have no duplicate check and do not go into the
                    // lookup, so getSlide never finds them.
                    leaderSlides.Add((DojoLeaderSlide)slide);
                    allSlides.Add(slide);
                }
                else
                        if (slide is JoinSlide)
                {
                    joinSlides.Add((JoinSlide)slide);
                    allSlides.Add(slide);
                }
            }
            // Only the first selected slide is subscribed to, and only while it is the sole
            // selection. With several slides selected, batched edits still produce a notice only
            // through that first slide's Update. ClearSlides removes the handler from the first
            // slide whenever any slide is selected.
            if (allSlides.Count == 1)
                allSlides[0].Update += TWSelectedSlides_Update;
        }

        /// <summary>
        /// While updates are held back, the notice is only recorded, so any number of slide changes
        /// in one batch become a single Update in ReleaseUpdate.
        /// </summary>
        private void TWSelectedSlides_Update(object sender, EventArgs e)
        {
            if (!suppressUpdate)
                Update?.Invoke(this, null);
            else
                caughtUpdate = true;
        }

        /// <summary>
        /// suppressUpdate marks a batch in progress; caughtUpdate records whether any notice
        /// arrived during it.
        /// </summary>
        internal bool suppressUpdate = false;
        internal bool caughtUpdate = false;
        /// <summary>
        /// Clears caughtUpdate so a notice left over from an earlier batch is not raised again.
        /// Calls do not nest: the first ReleaseUpdate ends the hold for any enclosing batch.
        /// </summary>
        private void SuppressUpdate()
        {
            caughtUpdate = false;
            suppressUpdate = true;
        }

        /// <summary>
        /// Raises Update only if a notice was caught, so a batch that changed nothing stays silent.
        /// </summary>
        private void ReleaseUpdate()
        {
            suppressUpdate = false;
            if (caughtUpdate)
                Update?.Invoke(this, null);
        }

        /// <summary>
        /// Looks up polling slides by slide ID only; any ID not in the lookup gives null.
        /// </summary>
        internal TWASlide getSlide(int id)
        {
            TWASlide slide = null;
            if (pollingSlideLookup.ContainsKey(id))
                slide = pollingSlideLookup[id];
            return slide;
        }

        /// <summary>
        /// Loads a slide through ConditionalLoadSlide, filtered by the given types. If a polling
        /// slide with the same ID is already cached, the cached object is returned when its slide
        /// index matches.
        /// </summary>
        public TWASlide LoadSlide(Slide slide, TPSlideType[] types)
        {
            TWASlide s = null;

            #region load slide
            s = TWASlide.ConditionalLoadSlide(slide, types);
            if (s != null && s.PollingSlide != null
              && pollingSlideLookup.ContainsKey(s.PPSlide.SlideID))
            {
                // Same ID at a different slide index: the fresh object keeps its own instance,
                // gets a new question ID from a new Guid, and is returned without replacing the
                // cached entry.
                if (s.PPSlide.SlideIndex != pollingSlideLookup[s.PPSlide.SlideID].PPSlide.SlideIndex)
                    s.LorvoniaQuestionID = TWQuestionModel.ShowGuid(Guid.NewGuid());
                else
                    s = pollingSlideLookup[s.PPSlide.SlideID];
            }
            #endregion
            return s;
        }

        /// <summary>
        /// Returns the cached polling slide for this slide ID, or loads it and caches it when
        /// loading succeeds. The loaded slide goes only into the lookup, not into any selection
        /// list.
        /// </summary>
        public PollingSlide LoadPollingSlide(Slide slide)
        {
            PollingSlide s = null;

            #region load polling slide
            if (pollingSlideLookup.ContainsKey(slide.SlideID))
                s = pollingSlideLookup[slide.SlideID];
            else
            {
                if ((s = PollingSlide.LoadSlide(slide)) != null)
                    pollingSlideLookup.Add(slide.SlideID, s);
            }
            #endregion
            return s;
        }

        /// <summary>
        /// Resets the selection before a new one is built; after it, every getter sees an empty
        /// selection.
        /// </summary>
        public void ClearSlides()
        {
            // The handler is removed before allSlides is cleared, because allSlides[0] is the only
            // slide AddSlide subscribed to.
            if (allSlides.Count > 0)
                allSlides[0].Update -= TWSelectedSlides_Update;
            multipleChoiceSlides.Clear();
            shortAnswerSlides.Clear();
            wordCloudSlides.Clear();
            numericResponseSlides.Clear();
            hotSpotSlides.Clear();
            allSlides.Clear();
            pollingSlides.Clear();
            leaderSlides.Clear();
            joinSlides.Clear();
            pollingSlideLookup.Clear();
        }

        /// <summary>
        /// Per-kind lists that the kind-specific properties iterate; AddSlide fills them and
        /// ClearSlides and the conversions empty or change them.
        /// </summary>
        internal List<MultipleChoiceSlide> multipleChoiceSlides = new List<MultipleChoiceSlide>();
        internal List<ShortAnswerSlide> shortAnswerSlides = new List<ShortAnswerSlide>();
        internal List<WordCloudSlide> wordCloudSlides = new List<WordCloudSlide>();
        internal List<NumericResponseSlide> numericResponseSlides = new List<NumericResponseSlide>();
        internal List<HotSpotSlide> hotSpotSlides = new List<HotSpotSlide>();
        /// <summary>
        /// Every selected slide of any handled kind, in the order added; the counts for Title,
        /// MultipleSlideTypes and the Solo properties come from here.
        /// </summary>
        internal List<TWASlide> allSlides = new List<TWASlide>();
        internal List<JoinSlide> joinSlides = new List<JoinSlide>();
        /// <summary>
        /// Keyed by slide ID. It serves both as the duplicate check in AddSlide and as the cache
        /// used by getSlide, LoadSlide and LoadPollingSlide.
        /// </summary>
        internal SortedList<int, PollingSlide> pollingSlideLookup = new SortedList<int, PollingSlide>();
        /// <summary>
        /// All selected polling slides regardless of kind; the shared polling settings and the
        /// chart settings iterate this list.
        /// </summary>
        internal List<PollingSlide> pollingSlides = new List<PollingSlide>();
        internal List<DojoLeaderSlide> leaderSlides = new List<DojoLeaderSlide>();
    }
}
