/*
 * Shows and edits the settings of the slides held in a TalsaLix.Utilities.TWSelectedSlides
 * selection, as a WPF user control. SetSlide swaps the selection and moves the subscription to its
 * Update event, and each Update rebuilds the pane through UpdatePanel. UpdatePanel first resets
 * the shared controls, then lets UpdateMultichoice, UpdateShortAnswer, UpdateNumericResponse,
 * UpdateHotSpot, UpdateLeaderboard and UpdateJoinSlide turn on their own sections, and finally
 * sets the chart and result settings by the number of polling slides. The event handlers write
 * each user change straight back to properties of currentSlides or its single-slide members, and
 * some of them refresh part of the pane. Ten answer controls of each kind are kept in parallel
 * lists, so a control's list position is the answer index passed to the slide.
 */
using System;

namespace TalsaLix.UserInterface
{
    public partial class TWTaskPaneWPF : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The selection the pane reflects, or null when nothing is selected; it is replaced only
        /// in SetSlide, which also moves the Update subscription. Many handlers below use it
        /// without a null check, so they expect to run only while a selection is set.
        /// </summary>
        TalsaLix.Utilities.TWSelectedSlides currentSlides = default;
        /// <summary>
        /// Set when the maximum box reports a new value; the value is written to the numeric slide
        /// later, on lost focus or on the next UpdateNumericResponse, and SetSlide clears the flag.
        /// </summary>
        bool hasPendingMaxChange = default;
        /// <summary>
        /// Set when the minimum box reports a new value and handled the same way as
        /// hasPendingMaxChange.
        /// </summary>
        bool hasPendingMinChange = default;
        /// <summary>
        /// Check boxes for answers 0 to 9 of a multiple-response question; the position in the list
        /// is the answer index that ChkAnswer_CheckedChanged passes to SetCorrect, and it matches
        /// the positions in optAnswers, pnlMCPoints and txtMCPoints.
        /// </summary>
        System.Collections.Generic.List<System.Windows.Controls.CheckBox> chkAnswers = new System.Collections.Generic.List<System.Windows.Controls.CheckBox>();
        /// <summary>
        /// Radio buttons for answers 0 to 9 when a question has a single correct answer, in the
        /// same order as chkAnswers.
        /// </summary>
        System.Collections.Generic.List<System.Windows.Controls.RadioButton> optAnswers = new System.Collections.Generic.List<System.Windows.Controls.RadioButton>();
        /// <summary>
        /// Per-answer points panels, shown only while advanced points are on and only for answers
        /// the question has.
        /// </summary>
        System.Collections.Generic.List<System.Windows.Controls.StackPanel> pnlMCPoints = new System.Collections.Generic.List<System.Windows.Controls.StackPanel>();
        /// <summary>
        /// Per-answer points boxes; txtMCPoints_ValueChanged uses the position of the sender in
        /// this list as the answer index.
        /// </summary>
        System.Collections.Generic.List<System.Windows.Controls.TextBox> txtMCPoints = new System.Collections.Generic.List<System.Windows.Controls.TextBox>();
        /// <summary>
        /// Records the exception caught while UpdateShortAnswer scans for a results slide.
        /// </summary>
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// InitializeComponent must run first, because it creates the named controls that the lists
        /// and handlers below refer to.
        /// </summary>
        public TWTaskPaneWPF() {
            this.InitializeComponent();
            // The order of these Add calls fixes the index mapping: chkCorrect_0 is answer 0 and
            // chkCorrect_9 is answer 9, and IndexOf in the handlers returns exactly this position.
            this.chkAnswers.Add(this.chkCorrect_0);
            this.chkAnswers.Add(this.chkCorrect_1);
            this.chkAnswers.Add(this.chkCorrect_2);
            this.chkAnswers.Add(this.chkCorrect_3);
            this.chkAnswers.Add(this.chkCorrect_4);
            this.chkAnswers.Add(this.chkCorrect_5);
            this.chkAnswers.Add(this.chkCorrect_6);
            this.chkAnswers.Add(this.chkCorrect_7);
            this.chkAnswers.Add(this.chkCorrect_8);
            this.chkAnswers.Add(this.chkCorrect_9);
            this.optAnswers.Add(this.optCorrect_0);
            this.optAnswers.Add(this.optCorrect_1);
            this.optAnswers.Add(this.optCorrect_2);
            this.optAnswers.Add(this.optCorrect_3);
            this.optAnswers.Add(this.optCorrect_4);
            this.optAnswers.Add(this.optCorrect_5);
            this.optAnswers.Add(this.optCorrect_6);
            this.optAnswers.Add(this.optCorrect_7);
            this.optAnswers.Add(this.optCorrect_8);
            this.optAnswers.Add(this.optCorrect_9);
            this.pnlMCPoints.Add(this.pnlMCPoints_0);
            this.pnlMCPoints.Add(this.pnlMCPoints_1);
            this.pnlMCPoints.Add(this.pnlMCPoints_2);
            this.pnlMCPoints.Add(this.pnlMCPoints_3);
            this.pnlMCPoints.Add(this.pnlMCPoints_4);
            this.pnlMCPoints.Add(this.pnlMCPoints_5);
            this.pnlMCPoints.Add(this.pnlMCPoints_6);
            this.pnlMCPoints.Add(this.pnlMCPoints_7);
            this.pnlMCPoints.Add(this.pnlMCPoints_8);
            this.pnlMCPoints.Add(this.pnlMCPoints_9);
            this.txtMCPoints.Add(this.txtMCPoints_0);
            this.txtMCPoints.Add(this.txtMCPoints_1);
            this.txtMCPoints.Add(this.txtMCPoints_2);
            this.txtMCPoints.Add(this.txtMCPoints_3);
            this.txtMCPoints.Add(this.txtMCPoints_4);
            this.txtMCPoints.Add(this.txtMCPoints_5);
            this.txtMCPoints.Add(this.txtMCPoints_6);
            this.txtMCPoints.Add(this.txtMCPoints_7);
            this.txtMCPoints.Add(this.txtMCPoints_8);
            this.txtMCPoints.Add(this.txtMCPoints_9);
            // Checked and Unchecked both go to one handler, which reads IsChecked from the sender,
            // so a single method records both marking and clearing an answer.
            foreach (System.Windows.Controls.CheckBox chkAnswer in this.chkAnswers) {
                chkAnswer.Checked += new System.Windows.RoutedEventHandler(this.ChkAnswer_CheckedChanged);
                chkAnswer.Unchecked += new System.Windows.RoutedEventHandler(this.ChkAnswer_CheckedChanged);
            }
            // If the radio buttons share a group, checking one unchecks the other, so the handler
            // runs for both of them.
            foreach (System.Windows.Controls.RadioButton optAnswer in this.optAnswers) {
                optAnswer.Checked += new System.Windows.RoutedEventHandler(this.optAnswer_CheckedChanged);
                optAnswer.Unchecked += new System.Windows.RoutedEventHandler(this.optAnswer_CheckedChanged);
            }
            // The numeric-input behavior raises its own routed event, so it is attached with
            // AddHandler; each handler reads the new value from e.OriginalSource as a double?.
            foreach (System.Windows.Controls.TextBox item in this.txtMCPoints) {
                item.AddHandler(BelriDex.UserInterface.Behaviors.TextBoxNumericInputBehavior.OnValueChangedEvent, new System.Windows.RoutedEventHandler(this.txtMCPoints_ValueChanged));
            }
            // Overall points for correct and incorrect answers, the accepted numeric value and the
            // countdown seconds are written to the selection as soon as the behavior reports a
            // value.
            this.txtPoints.AddHandler(BelriDex.UserInterface.Behaviors.TextBoxNumericInputBehavior.OnValueChangedEvent, new System.Windows.RoutedEventHandler(this.txtPoints_ValueChanged));
            this.txtIncorrectPoints.AddHandler(BelriDex.UserInterface.Behaviors.TextBoxNumericInputBehavior.OnValueChangedEvent, new System.Windows.RoutedEventHandler(this.txtIncorrectPoints_ValueChanged));
            this.txtCorrectValue.AddHandler(BelriDex.UserInterface.Behaviors.TextBoxNumericInputBehavior.OnValueChangedEvent, new System.Windows.RoutedEventHandler(this.txtCorrectValue_ValueChanged));
            // The minimum and maximum handlers only mark a pending change; the value itself is
            // written on lost focus or in UpdateNumericResponse.
            this.txtMinimum.AddHandler(BelriDex.UserInterface.Behaviors.TextBoxNumericInputBehavior.OnValueChangedEvent, new System.Windows.RoutedEventHandler(this.txtMinimum_ValueChanged));
            this.txtMaximum.AddHandler(BelriDex.UserInterface.Behaviors.TextBoxNumericInputBehavior.OnValueChangedEvent, new System.Windows.RoutedEventHandler(this.txtMaximum_ValueChanged));
            this.txtCountdownSeconds.AddHandler(BelriDex.UserInterface.Behaviors.TextBoxNumericInputBehavior.OnValueChangedEvent, new System.Windows.RoutedEventHandler(this.txtCountdownSeconds_ValueChanged));
        }
        /// <summary>
        /// The old selection is unsubscribed before the new one is stored, so Update events from a
        /// selection the pane no longer shows cannot trigger a refresh. Both pending flags are
        /// cleared first, because the UpdatePanel call below reaches UpdateNumericResponse, which
        /// would otherwise write the minimum or maximum text typed for the previous selection into
        /// the new numeric slide.
        /// </summary>
        internal void SetSlide(TalsaLix.Utilities.TWSelectedSlides slides) {
            if (currentSlides != null) {
                currentSlides.Update -= CurrentSlides_Update;
            }
            hasPendingMinChange = false;
            hasPendingMaxChange = false;
            currentSlides = slides;
            if (currentSlides != null) {
                currentSlides.Update += CurrentSlides_Update;
            }
            // Refreshes at once; with a null selection this shows the no-selection message.
            UpdatePanel();
        }
        /// <summary>
        /// Raised by the current selection; the whole pane is rebuilt rather than only the part
        /// that changed.
        /// </summary>
        void CurrentSlides_Update(object sender, System.EventArgs e) {
            UpdatePanel();
        }
        /// <summary>
        /// Appends a slide-count phrase to a section header. For 1 it appends " " plus
        /// Translations.OneSlide; for 3 it formats Translations.XSlides with an empty string as
        /// argument 0 and "3" as argument 1; for 0 or a negative count the title is returned
        /// unchanged.
        /// </summary>
        string SectionTitle(string mainTitle, int slideCount) {
            string Result = mainTitle;
            if (slideCount == 1)
                Result += " " + Translations.OneSlide;
            else if (slideCount > 1)
                Result += " " + String.Format(Translations.XSlides, String.Empty, slideCount.ToString());
            return Result;
        }
        /// <summary>
        /// Rebuilds every section from the current selection. Shared controls are reset first, the
        /// section updaters then switch on only what applies, and the polling-slide block last
        /// overrides chart and result controls, so moving these steps changes which visibility
        /// wins.
        /// </summary>
        public void UpdatePanel() {
            // A null selection and an empty one are handled alike: only the no-selection message
            // stays visible.
            if (currentSlides == null || currentSlides.allSlides.Count == 0) {
                this.lblTitle.Text = Translations.QuestionSettings_NotApplicable;
                this.pnlQuestion.Visibility = System.Windows.Visibility.Collapsed;
                this.lblTitle.Visibility = System.Windows.Visibility.Collapsed;
                this.lblNoSelection.Visibility = System.Windows.Visibility.Visible;
                this.pnlLeaderBoards.Visibility = System.Windows.Visibility.Collapsed;
                this.pnlJoinSlide.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                // At least one slide is selected from here on.
                this.lblTitle.Text = currentSlides.Title;
                this.lblTitle.Visibility = System.Windows.Visibility.Visible;
                this.lblNoSelection.Visibility = System.Windows.Visibility.Collapsed;
                // Section headers appear only when the selection mixes slide types; the numeric,
                // hot spot and leaderboard headers also need at least one slide of their kind.
                this.lblScoringSettings.Visibility = currentSlides.MultipleSlideTypes ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.lblScoringSettings.Text = SectionTitle(Translations.ScoringSettings, currentSlides.pollingSlides.Count);
                this.chkAnonymous.IsChecked = currentSlides.Anonymous;
                // IsChecked is a bool?, so the comparison is true only for false: an unchecked box
                // shows the scoring panel, while true and null (mixed) both hide it.
                this.pnlInnerScoring.Visibility = this.chkAnonymous.IsChecked == false ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.lblMultipleChoice.Visibility = currentSlides.MultipleSlideTypes ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.lblMultipleChoice.Text = SectionTitle(Translations.MultipleChoice, currentSlides.multipleChoiceSlides.Count);
                this.lblShortAnswer.Visibility = currentSlides.MultipleSlideTypes ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.lblShortAnswer.Text = SectionTitle(Translations.ShortAnswer, currentSlides.shortAnswerSlides.Count);
                this.lblNumericResponse.Visibility = currentSlides.MultipleSlideTypes && currentSlides.numericResponseSlides.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.lblNumericResponse.Text = SectionTitle(Translations.NumericResponse, currentSlides.numericResponseSlides.Count);
                this.lblHotSpot.Visibility = currentSlides.MultipleSlideTypes && currentSlides.hotSpotSlides.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.lblHotSpot.Text = SectionTitle(BelriDex.Translations.HotSpot, currentSlides.hotSpotSlides.Count);
                this.lblLeaderBoardSettings.Visibility = currentSlides.MultipleSlideTypes && currentSlides.leaderSlides.Count > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.lblLeaderBoardSettings.Text = SectionTitle(Translations.Leaderboard, currentSlides.leaderSlides.Count);
                this.lblOtherSettings.Visibility = currentSlides.MultipleSlideTypes ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.pnlQuestion.Visibility = System.Windows.Visibility.Visible;
                this.chkUseCountdown.IsChecked = currentSlides.UseCountdownTimer;
                this.chkAutoStartCountdown.IsChecked = currentSlides.AutoStartCountdown;
                // "!= false" enables the countdown time for true and for null, so a mixed
                // selection still allows editing the time.
                this.pnlCountdownTime.IsEnabled = this.chkUseCountdown.IsChecked != false;
                // CorrectPoints is written from a double? in txtPoints_ValueChanged, so it is
                // nullable here, and a null value shows as an empty box.
                this.txtPoints.Text = currentSlides.CorrectPoints.ToString();
                this.txtIncorrectPoints.Text = currentSlides.IncorrectPoints.ToString();
                this.chkShowCorrectAnswer.IsChecked = currentSlides.ShowCorrectAnswers;
                this.txtCountdownSeconds.Text = currentSlides.CountdownTime.ToString();
                // These defaults are reset on every refresh because the pane is reused across
                // selections; the section updaters and the polling-slide block switch them back on
                // or off as needed.
                this.pnlChartValue.Visibility = System.Windows.Visibility.Visible;
                this.btnAddChart.Visibility = System.Windows.Visibility.Collapsed;
                this.pnlOptions.Visibility = System.Windows.Visibility.Visible;
                this.btnResultSlide.Visibility = System.Windows.Visibility.Collapsed;
                // Hidden here and shown again by UpdateMultichoice or UpdateShortAnswer only when
                // their slides support it.
                this.chkRequireAllCorrect.Visibility = System.Windows.Visibility.Collapsed;
                this.chkFirstResponseOnly.IsChecked = currentSlides.FirstResponseOnly;
                // Shown only when the selection reports that the option applies.
                this.chkFirstResponseOnly.Visibility = currentSlides.ShowFirstResponseOnly ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                // Runs after the defaults above, so each updater can override them;
                // UpdateShortAnswer, for instance, may set pnlChartValue again.
                this.UpdateMultichoice();
                this.UpdateShortAnswer();
                this.UpdateNumericResponse();
                this.UpdateHotSpot();
                this.UpdateLeaderboard();
                this.UpdateJoinSlide();
                // Three cases by polling-slide count: none, exactly one without a chart, and all
                // others.
                if (currentSlides.pollingSlides.Count == 0) {
                    // With no polling slides these are hidden, overriding the correct-answer box
                    // that UpdateMultichoice may have just shown.
                    this.chkAnonymous.Visibility = System.Windows.Visibility.Collapsed;
                    this.chkShowCorrectAnswer.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlOtherSettings.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (currentSlides.pollingSlides.Count == 1 && currentSlides.pollingSlides[0].chart == null) {
                    // A single polling slide without a chart: every chart setting is hidden, and
                    // the pane offers either the result display choice or an Add Chart button.
                    this.pnlOtherSettings.Visibility = System.Windows.Visibility.Visible;
                    this.chkAnonymous.Visibility = System.Windows.Visibility.Visible;
                    this.chkShowCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
                    this.pnlChartLabels.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlChartValue.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlChartType.Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlChartColors.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnSetColors.Visibility = System.Windows.Visibility.Collapsed;
                    // A hot spot slide gets the result display choice instead of the button to add
                    // a chart.
                    if (currentSlides.SoloHotSpotSlide != null) {
                        this.pnlShowResults.Visibility = System.Windows.Visibility.Visible;
                        this.btnAddChart.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else {
                        this.pnlShowResults.Visibility = System.Windows.Visibility.Collapsed;
                        this.btnAddChart.Visibility = System.Windows.Visibility.Visible;
                    }
                    {
                        // Null maps to -1, no item, as for a mixed selection; the three values map
                        // to items 0 to 2 in the same order that cboShowResults_SelectionChanged
                        // reads back. Index -1 matches no case there, so clearing the selection
                        // writes nothing back.
                        ValvoTia.TWResultDisplay? ResultDisplay = currentSlides.ResultDisplay;
                        if (!ResultDisplay.HasValue) {
                            this.cboShowResults.SelectedIndex = -1;
                        }
                        else {
                            ResultDisplay = currentSlides.ResultDisplay;
                            if (ResultDisplay.HasValue)
                                switch (ResultDisplay.GetValueOrDefault()) {
                                    case ValvoTia.TWResultDisplay.AFTER_POLLING:
                                        this.cboShowResults.SelectedIndex = 0;
                                        break;
                                    case ValvoTia.TWResultDisplay.DURING_POLLING:
                                        this.cboShowResults.SelectedIndex = 1;
                                        break;
                                    case ValvoTia.TWResultDisplay.HIDE:
                                        this.cboShowResults.SelectedIndex = 2;
                                        break;
                            }
                        }
                    }
                }
                else {
                    // Two or more polling slides, or one that already has a chart.
                    this.chkAnonymous.Visibility = System.Windows.Visibility.Visible;
                    this.chkShowCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
                    this.pnlOtherSettings.Visibility = System.Windows.Visibility.Visible;
                    // When every polling slide is a word cloud or a hot spot, chart value and
                    // colors do not apply. Example: one word cloud plus one hot spot gives 2 == 1
                    // + 1, so both panels are hidden.
                    if (currentSlides.pollingSlides.Count == currentSlides.wordCloudSlides.Count + currentSlides.hotSpotSlides.Count) {
                        this.pnlChartValue.Visibility = System.Windows.Visibility.Collapsed;
                        this.pnlChartColors.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else {
                        this.pnlChartValue.Visibility = System.Windows.Visibility.Visible;
                        this.pnlChartColors.Visibility = System.Windows.Visibility.Visible;
                        {
                            // Null gives -1; PERCENT gives item 1; any other value gives item 0,
                            // which cboChartValue_SelectionChanged maps back to COUNT.
                            ValvoTia.ChartValueFormat? ChartValue = currentSlides.ChartValue;
                            if (!ChartValue.HasValue) {
                                this.cboChartValue.SelectedIndex = -1;
                            }
                            else {
                                ChartValue = currentSlides.ChartValue;
                                if (ChartValue.GetValueOrDefault() == ValvoTia.ChartValueFormat.PERCENT && ChartValue.HasValue) {
                                    this.cboChartValue.SelectedIndex = 1;
                                }
                                else {
                                    this.cboChartValue.SelectedIndex = 0;
                                }
                            }
                        }
                    }
                    {
                        // Null gives -1; CORRECTINCORRECT gives item 1, DEFINED item 2, and any
                        // other value item 0, which cboChartColors_SelectionChanged maps back to
                        // SCHEME.
                        ValvoTia.TWColorType? ChartColors = currentSlides.ChartColors;
                        if (!ChartColors.HasValue) {
                            this.cboChartColors.SelectedIndex = -1;
                        }
                        else {
                            ChartColors = currentSlides.ChartColors;
                            if (ChartColors.GetValueOrDefault() == ValvoTia.TWColorType.CORRECTINCORRECT && ChartColors.HasValue) {
                                this.cboChartColors.SelectedIndex = 1;
                            }
                            else {
                                ChartColors = currentSlides.ChartColors;
                                if (ChartColors.GetValueOrDefault() == ValvoTia.TWColorType.DEFINED && ChartColors.HasValue) {
                                    this.cboChartColors.SelectedIndex = 2;
                                }
                                else {
                                    this.cboChartColors.SelectedIndex = 0;
                                }
                            }
                        }
                    }
                    // The Set Colors button follows HasDefinedColors;
                    // cboChartColors_SelectionChanged applies the same rule after a user change.
                    this.btnSetColors.Visibility = currentSlides.HasDefinedColors ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    this.pnlShowResults.Visibility = System.Windows.Visibility.Visible;
                    {
                        // Same mapping as in the single-slide case, with null shown as no item.
                        ValvoTia.TWResultDisplay? ResultDisplay = currentSlides.ResultDisplay;
                        if (!ResultDisplay.HasValue) {
                            this.cboShowResults.SelectedIndex = -1;
                        }
                        else {
                            ResultDisplay = currentSlides.ResultDisplay;
                            if (ResultDisplay.HasValue)
                                switch (ResultDisplay.GetValueOrDefault()) {
                                    case ValvoTia.TWResultDisplay.AFTER_POLLING:
                                        this.cboShowResults.SelectedIndex = 0;
                                        break;
                                    case ValvoTia.TWResultDisplay.DURING_POLLING:
                                        this.cboShowResults.SelectedIndex = 1;
                                        break;
                                    case ValvoTia.TWResultDisplay.HIDE:
                                        this.cboShowResults.SelectedIndex = 2;
                                        break;
                            }
                        }
                    }
                }
                this.pnlQuestion.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Fills the multiple-choice section when the selection contains any multiple-choice slide
        /// and hides it otherwise. Per-answer editing is offered only when SoloMultipleChoiceSlide
        /// is set.
        /// </summary>
        private void UpdateMultichoice() {
            if (currentSlides.multipleChoiceSlides.Count > 0) {
                this.chkShowCorrectAnswer.Visibility = System.Windows.Visibility.Visible;
                // The require-all-correct box is shown unless the value is false, so a mixed
                // selection also shows it.
                if (currentSlides.IsMultipleResponse != false) {
                    this.chkRequireAllCorrect.Visibility = System.Windows.Visibility.Visible;
                    this.chkRequireAllCorrect.IsChecked = currentSlides.RequireAllCorrect;
                }
                {
                    // Items 0 to 4 follow the order used in cboChartType_SelectionChanged. Null or
                    // any other value falls to the default case, which clears the selection and
                    // sets the text to "Mixed". SelectionChanged fires only when the index really
                    // changes, so reapplying the same index here does not start another
                    // UpdatePanel from that handler.
                    ValvoTia.TWChartType? ChartType = currentSlides.ChartType;
                    switch (ChartType) {
                        case ValvoTia.TWChartType.VERTICAL:
                            this.cboChartType.SelectedIndex = 0;
                            break;
                        case ValvoTia.TWChartType.HORIZONTAL:
                            this.cboChartType.SelectedIndex = 1;
                            break;
                        case ValvoTia.TWChartType.DOUGHNUT:
                            this.cboChartType.SelectedIndex = 2;
                            break;
                        case ValvoTia.TWChartType.PIE:
                            this.cboChartType.SelectedIndex = 3;
                            break;
                        case ValvoTia.TWChartType.RESPONSESONLY:
                            this.cboChartType.SelectedIndex = 4;
                            break;
                        default:
                            this.cboChartType.SelectedIndex = -1;
                            this.cboChartType.Text = "Mixed";
                            break;
                    }
                    // Null gives -1; true gives item 0 (bullets) and false item 1, the reverse of
                    // the mapping in cboChartLabels_SelectionChanged.
                    bool? UseBulletsOnChart = currentSlides.UseBulletsOnChart;
                    if (!UseBulletsOnChart.HasValue) {
                        this.cboChartLabels.SelectedIndex = -1;
                    }
                    else {
                        UseBulletsOnChart = currentSlides.UseBulletsOnChart;
                        if (UseBulletsOnChart.GetValueOrDefault() == true && UseBulletsOnChart.HasValue) {
                            this.cboChartLabels.SelectedIndex = 0;
                        }
                        else {
                            this.cboChartLabels.SelectedIndex = 1;
                        }
                    }
                }
                {
                    // Null gives -1; Numeric is item 1, Alpha_Upper item 2, Alpha_Lower item 3,
                    // and any other style item 0, which cboBulletStyle_SelectionChanged maps back
                    // to Zero_Based.
                    ValvoTia.TWBulletStyle? BulletStyle = currentSlides.BulletStyle;
                    if (BulletStyle.HasValue) {
                        BulletStyle = currentSlides.BulletStyle;
                        switch (BulletStyle.GetValueOrDefault()) {
                            case ValvoTia.TWBulletStyle.Alpha_Upper:
                                this.cboBulletStyle.SelectedIndex = 2;
                                break;
                            case ValvoTia.TWBulletStyle.Alpha_Lower:
                                this.cboBulletStyle.SelectedIndex = 3;
                                break;
                            case ValvoTia.TWBulletStyle.Numeric:
                                this.cboBulletStyle.SelectedIndex = 1;
                                break;
                            default:
                                this.cboBulletStyle.SelectedIndex = 0;
                                break;
                        }
                    }
                    else
                        this.cboBulletStyle.SelectedIndex = -1;
                    // True/false questions never offer advanced points, and the box is unchecked
                    // so UpdateAnswers below lays the answers out without per-answer points.
                    if (currentSlides.SoloMultipleChoiceSlide != null) {
                        if (currentSlides.SoloMultipleChoiceSlide.IsTrueFalse == true) {
                            this.chkShowAdvancedPoints.Visibility = System.Windows.Visibility.Collapsed;
                            this.chkShowAdvancedPoints.IsChecked = false;
                        }
                        else {
                            this.chkShowAdvancedPoints.Visibility = System.Windows.Visibility.Visible;
                            this.chkShowAdvancedPoints.IsChecked = currentSlides.SoloMultipleChoiceSlide.UseAdvancedPoints;
                        }
                        this.pnlAnswers.Visibility = System.Windows.Visibility.Visible;
                        // With per-answer points the shared correct/incorrect scoring does not
                        // apply, so it is hidden.
                        if (this.chkShowAdvancedPoints.IsChecked.GetValueOrDefault())
                            this.pnlInnerScoring.Visibility = System.Windows.Visibility.Collapsed;
                        // Answers of a LinkedMultipleChoiceSlide are shown but cannot be edited.
                        if (currentSlides.SoloMultipleChoiceSlide is LinkedMultipleChoiceSlide)
                            this.pnlAnswers.IsEnabled = false;
                        else
                            this.pnlAnswers.IsEnabled = true;
                        // Runs after chkShowAdvancedPoints has been set, because UpdateAnswers
                        // reads it to choose the layout.
                        this.UpdateAnswers();
                        this.btnResultSlide.Visibility = System.Windows.Visibility.Visible;
                        // The button toggles between adding and removing, using the same null test
                        // as btnResultSlide_Click.
                        if (currentSlides.SoloMultipleChoiceSlide.ResultSlide == null)
                            this.btnResultSlide.Content = Translations.AddResultSlide;
                        else
                            this.btnResultSlide.Content = Translations.RemoteResultSlide;
                    }
                    else {
                        // Without a single multiple-choice slide no per-answer controls are shown.
                        this.pnlAnswers.Visibility = System.Windows.Visibility.Collapsed;
                        this.chkShowAdvancedPoints.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Chart type applies to every multiple-choice selection, while chart labels
                    // appear only when HasChartLabels allows them.
                    this.pnlChartLabels.Visibility = currentSlides.HasChartLabels ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    this.pnlChartType.Visibility = System.Windows.Visibility.Visible;
                    this.pnlMultipleChoice.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else {
                this.pnlChartLabels.Visibility = System.Windows.Visibility.Collapsed;
                this.pnlMultipleChoice.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Lays out the answer controls of SoloMultipleChoiceSlide, which must be non-null because
        /// it is used without a check; every caller tests it first. Multiple-response questions use
        /// check boxes and the others radio buttons, and answers past the question's count are
        /// hidden.
        /// </summary>
        private void UpdateAnswers() {
            bool advancedPoints = this.chkShowAdvancedPoints.IsChecked.GetValueOrDefault();
            if (advancedPoints) {
                this.pnlInnerScoring.Visibility = System.Windows.Visibility.Collapsed;
                // With advanced points column 1 is widened to 3* and the layout below keeps every
                // answer in column 0; without them it goes back to 1* for the second column of
                // answers.
                this.pnlAnswers.ColumnDefinitions[1].Width = new System.Windows.GridLength(3, System.Windows.GridUnitType.Star);
            }
            else {
                // Without advanced points the shared scoring panel follows anonymity: hidden when
                // the box is checked, shown when it is false or null.
                this.pnlInnerScoring.Visibility = this.chkAnonymous.IsChecked.GetValueOrDefault() ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                this.pnlAnswers.ColumnDefinitions[1].Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);
            }
            if (currentSlides.SoloMultipleChoiceSlide.IsMultipleResponse) {
                this.lblMSAnswers.Visibility = System.Windows.Visibility.Visible;
                this.lblMCAnswers.Visibility = System.Windows.Visibility.Collapsed;
                this.btnClearCorrect.IsEnabled = currentSlides.SoloMultipleChoiceSlide.HasCorrect;
                // All ten controls are visited, so controls left over from a slide with more
                // answers are hidden again; answers beyond the tenth have no control.
                for (int i = 0; i < this.chkAnswers.Count; i++) {
                    this.optAnswers[i].Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlMCPoints[i].Visibility = advancedPoints ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    // Points are loaded for every row, including hidden ones.
                    this.txtMCPoints[i].Text = currentSlides.SoloMultipleChoiceSlide.GetAnswerPoints(i).ToString();
                    // Labels are taken at i + 1, so the array must have at least one more entry
                    // than the number of answers shown; entry 0 is not used here.
                    string[] BULLETS = ValvoTia.ZenriVex.TWMultipleChoiceQuestion.GetBULLETS(currentSlides.SoloMultipleChoiceSlide.BulletStyle);
                    if (i < currentSlides.SoloMultipleChoiceSlide.MCQuestion.answers.answer.Count) {
                        this.chkAnswers[i].Visibility = System.Windows.Visibility.Visible;
                        this.chkAnswers[i].Content = BULLETS[i + 1];
                        // When the state changes, this raises ChkAnswer_CheckedChanged, which
                        // writes the same value back and saves the slide.
                        this.chkAnswers[i].IsChecked = currentSlides.SoloMultipleChoiceSlide.IsCorrect(i);
                        // Without advanced points answers 0 to 4 go to column 0, rows 1 to 5, and
                        // answers 5 to 9 to column 1, rows 1 to 5 (answer 5 is row 1, answer 9 row
                        // 5). With advanced points answer i goes to row i + 1 of column 0.
                        if (!advancedPoints && i > 4) {
                            System.Windows.Controls.Grid.SetColumn(this.chkAnswers[i], 1);
                            System.Windows.Controls.Grid.SetRow(this.chkAnswers[i], i - 4);
                        }
                        else {
                            System.Windows.Controls.Grid.SetColumn(this.chkAnswers[i], 0);
                            System.Windows.Controls.Grid.SetRow(this.chkAnswers[i], i + 1);
                        }
                    }
                    else {
                        // Points panels of missing answers are hidden as well, even when advanced
                        // points are on.
                        this.chkAnswers[i].Visibility = System.Windows.Visibility.Collapsed;
                        this.pnlMCPoints[i].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
            else {
                // A single correct answer: radio buttons replace the check boxes, with the same
                // labels, points and layout rules.
                this.lblMSAnswers.Visibility = System.Windows.Visibility.Collapsed;
                this.lblMCAnswers.Visibility = System.Windows.Visibility.Visible;
                this.btnClearCorrect.IsEnabled = currentSlides.SoloMultipleChoiceSlide.HasCorrect;
                // The loop length is optAnswers.Count, which is also ten, so the parallel lists
                // are indexed alike.
                for (int i = 0; i < this.optAnswers.Count; i++) {
                    this.chkAnswers[i].Visibility = System.Windows.Visibility.Collapsed;
                    this.pnlMCPoints[i].Visibility = advancedPoints ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    this.txtMCPoints[i].Text = currentSlides.SoloMultipleChoiceSlide.GetAnswerPoints(i).ToString();
                    string[] BULLETS = ValvoTia.ZenriVex.TWMultipleChoiceQuestion.GetBULLETS(currentSlides.SoloMultipleChoiceSlide.BulletStyle);
                    if (i < currentSlides.SoloMultipleChoiceSlide.MCQuestion.answers.answer.Count) {
                        this.optAnswers[i].Visibility = System.Windows.Visibility.Visible;
                        this.optAnswers[i].Content = BULLETS[i + 1];
                        // A change in IsChecked raises optAnswer_CheckedChanged, which records it
                        // on the slide and saves it.
                        this.optAnswers[i].IsChecked = currentSlides.SoloMultipleChoiceSlide.IsCorrect(i);
                        if (!advancedPoints && i > 4) {
                            System.Windows.Controls.Grid.SetColumn(this.optAnswers[i], 1);
                            System.Windows.Controls.Grid.SetRow(this.optAnswers[i], i - 4);
                        }
                        else {
                            System.Windows.Controls.Grid.SetColumn(this.optAnswers[i], 0);
                            System.Windows.Controls.Grid.SetRow(this.optAnswers[i], i + 1);
                        }
                    }
                    else {
                        this.optAnswers[i].Visibility = System.Windows.Visibility.Collapsed;
                        this.pnlMCPoints[i].Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// Shows case-sensitivity, require-all-correct, conversion buttons and the keyword list for
        /// short-answer and word-cloud slides. The panel starts visible and is hidden at the end
        /// only when neither the case-sensitive box nor the keyword list is in use.
        /// </summary>
        private void UpdateShortAnswer() {
            this.pnlShortAnswer.Visibility = System.Windows.Visibility.Visible;
            // Either kind shows the shared options; each kind also shows the button that converts
            // to the other kind.
            if (currentSlides.shortAnswerSlides.Count > 0 || currentSlides.wordCloudSlides.Count > 0) {
                if (currentSlides.shortAnswerSlides.Count > 0) {
                    this.chkCaseSensitive.Visibility = System.Windows.Visibility.Visible;
                    this.chkCaseSensitive.IsChecked = currentSlides.CaseSensitive;
                    this.chkRequireAllCorrect.Visibility = System.Windows.Visibility.Visible;
                    this.chkRequireAllCorrect.IsChecked = currentSlides.RequireAllCorrect;
                    this.btnConvertToWordCloud.Visibility = System.Windows.Visibility.Visible;
                }
                else
                    this.btnConvertToWordCloud.Visibility = System.Windows.Visibility.Collapsed;
                // A selection with both kinds shows both conversion buttons.
                if (currentSlides.wordCloudSlides.Count > 0) {
                    this.chkCaseSensitive.Visibility = System.Windows.Visibility.Visible;
                    this.chkCaseSensitive.IsChecked = currentSlides.CaseSensitive;
                    this.chkRequireAllCorrect.Visibility = System.Windows.Visibility.Visible;
                    this.chkRequireAllCorrect.IsChecked = currentSlides.RequireAllCorrect;
                    this.btnConvertToShortAnswer.Visibility = System.Windows.Visibility.Visible;
                }
                else
                    this.btnConvertToShortAnswer.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
                this.chkCaseSensitive.Visibility = System.Windows.Visibility.Collapsed;
            // Keywords are edited only for a single slide: the solo short-answer slide, else the
            // solo word-cloud slide, and none when both exist. The word-cloud slide is held in the
            // same ShortAnswerSlide variable.
            ShortAnswerSlide Keywords = currentSlides.SoloShortAnswerSlide;
            if (Keywords == null)
                Keywords = currentSlides.SoloWordCloudSlide;
            else if (currentSlides.SoloWordCloudSlide != null)
                Keywords = null;
            if (Keywords != null) {
                this.pnlKeywords.Visibility = System.Windows.Visibility.Visible;
                // Keywords are joined one per line with a ';' separator. Setting Text raises
                // txtKeywords_TextChanged, which splits on ';' and trims, so "red;\r\nblue" comes
                // back as "red" and "blue".
                this.txtKeywords.Text = string.Join(";\r\n", Keywords.Keywords.ToArray());
                try {
                    // The presentation's Slides collection is indexed from 1, and the scan stops
                    // at the first results slide that LinkedSlides.Uses ties to this question ID.
                    for (int index = 1; index <= Keywords.PPSlide.Parent.Slides.Count; index++) {
                        TalsaLix.Slides.ResultsSlide ResultSlide = TalsaLix.Slides.ResultsSlide.LoadSlide(Keywords.PPSlide.Parent.Slides[index]);
                        if (ResultSlide != null && LinkedSlides.Uses((ILinkedSlide)ResultSlide, Keywords.LorvoniaQuestionID)) {
                            break;
                        }
                    }
                }
                catch (Exception ex) {
                    // An exception while scanning is logged and the rest of the refresh still
                    // runs.
                    logger.Error(ex, "Attempting to show ResultsSlide results");
                }
                // The chart value choice is shown when the counts of short-answer and word-cloud
                // slides differ; with one short-answer slide and none of the other it is shown.
                this.pnlChartValue.Visibility = (currentSlides.shortAnswerSlides.Count != currentSlides.wordCloudSlides.Count) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
                this.pnlKeywords.Visibility = System.Windows.Visibility.Collapsed;
            // Hidden only when the selection has neither short-answer nor word-cloud slides.
            if (this.chkCaseSensitive.Visibility == System.Windows.Visibility.Collapsed && Keywords == null)
                this.pnlShortAnswer.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Works only on SoloNumericResponseSlide. Pending minimum or maximum text is written to
        /// the slide first, and the controls are then reloaded from the slide, so typed values come
        /// back in the slide's own format.
        /// </summary>
        private void UpdateNumericResponse() {
            if (currentSlides.SoloNumericResponseSlide != null) {
                // Any exception from these setters is caught and ignored, so the controls are
                // still reloaded.
                try {
                    // DoubleOrNull turns text that does not parse into null, and both pending
                    // flags are cleared after the write.
                    if (hasPendingMinChange) {
                        currentSlides.SoloNumericResponseSlide.MinValue = DoubleOrNull(this.txtMinimum.Text);
                        hasPendingMinChange = hasPendingMaxChange = false;
                    }
                    if (hasPendingMaxChange) {
                        currentSlides.SoloNumericResponseSlide.MaxValue = DoubleOrNull(this.txtMaximum.Text);
                        hasPendingMaxChange = hasPendingMinChange = false;
                    }
                }
                catch (Exception) { }
                // RANGE selects item 1 and loads the minimum and maximum; any other method selects
                // item 0, which cboNumericScoring_SelectionChanged maps back to VALUE. If the
                // index changes, that handler runs and calls this method again.
                switch (currentSlides.SoloNumericResponseSlide.ScoringMethod) {
                    case NumericResponseSlide.NumericScoringMethod.RANGE:
                        this.cboNumericScoring.SelectedIndex = 1;
                        this.txtMinimum.Text = currentSlides.SoloNumericResponseSlide.MinValue.ToString();
                        this.txtMaximum.Text = currentSlides.SoloNumericResponseSlide.MaxValue.ToString();
                        break;
                    default:
                        this.cboNumericScoring.SelectedIndex = 0;
                        // The text is rewritten only when its parsed value differs, so "2.50" is
                        // kept while the slide holds 2.5.
                        if (DoubleOrNull(this.txtCorrectValue.Text) != currentSlides.SoloNumericResponseSlide.AcceptableValue)
                            this.txtCorrectValue.Text = currentSlides.SoloNumericResponseSlide.AcceptableValue.ToString();
                        break;
                }
                // Range scoring shows the minimum and maximum boxes, the other methods the single
                // accepted value.
                bool range = currentSlides.SoloNumericResponseSlide.ScoringMethod == NumericResponseSlide.NumericScoringMethod.RANGE;
                this.pnlRange.Visibility = range ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.txtCorrectValue.Visibility = !range ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.pnlNumericResponse.Visibility = System.Windows.Visibility.Visible;
                // The closest-response button appears only when PelvoZo.SystemSettings.DebugMode
                // is on; its label follows whether a WagerSlide exists, as in
                // btnInsertWager_Click.
                this.btnNumericWager.Visibility = PelvoZo.SystemSettings.DebugMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (currentSlides.SoloNumericResponseSlide.WagerSlide == null)
                    this.btnNumericWager.Content = "Add Closest Response";
                else
                    this.btnNumericWager.Content = "Remove Closest Response";
            }
            else
                this.pnlNumericResponse.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// The spot buttons act on SoloHotSpotSlide, so they are shown only when it exists;
        /// otherwise the hot spot header is shown instead. This overrides the header visibility set
        /// in UpdatePanel.
        /// </summary>
        private void UpdateHotSpot() {
            if (currentSlides.hotSpotSlides.Count > 0) {
                this.pnlHotSpot.Visibility = System.Windows.Visibility.Visible;
                if (currentSlides.SoloHotSpotSlide != null) {
                    this.btnClearSpots.Visibility = System.Windows.Visibility.Visible;
                    this.btnInsertSpot.Visibility = System.Windows.Visibility.Visible;
                    this.lblHotSpot.Visibility = System.Windows.Visibility.Collapsed;
                }
                else {
                    this.btnClearSpots.Visibility = System.Windows.Visibility.Collapsed;
                    this.btnInsertSpot.Visibility = System.Windows.Visibility.Collapsed;
                    this.lblHotSpot.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
                this.pnlHotSpot.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Shows leaderboard settings when any leader slide is selected; the display count appears
        /// only when CanChangeDisplayCount allows it.
        /// </summary>
        private void UpdateLeaderboard() {
            if (currentSlides.leaderSlides.Count > 0) {
                this.pnlLeaderBoards.Visibility = System.Windows.Visibility.Visible;
                DojoLeaderSlide LeaderSlide = currentSlides.SoloLeaderSlide;
                if (currentSlides.CanChangeDisplayCount) {
                    this.pnlDisplayCount.Visibility = System.Windows.Visibility.Visible;
                    this.lblDisplayCountHelp.Visibility = System.Windows.Visibility.Visible;
                    int? ItemDisplayCount = currentSlides.ItemDisplayCount;
                    // 5 maps to item 0 and 10 to item 1; null or any other count clears the
                    // selection, matching cboDisplayCount_SelectionChanged.
                    switch (ItemDisplayCount) {
                        case 5:
                            this.cboDisplayCount.SelectedIndex = 0;
                            break;
                        case 10:
                            this.cboDisplayCount.SelectedIndex = 1;
                            break;
                        default:
                            this.cboDisplayCount.SelectedIndex = -1;
                            break;
                    }
                }
                else {
                    this.pnlDisplayCount.Visibility = System.Windows.Visibility.Collapsed;
                    this.lblDisplayCountHelp.Visibility = System.Windows.Visibility.Collapsed;
                }
                // Null clears the selection; None, Bounce, Fade and FlyIn map to items 0 to 3, the
                // order cboAnimationEffect_SelectionChanged reads back. Any other value leaves the
                // current index as is.
                TalsaLix.Enums.TWAnimationEffect? LeaderAnimationEffect = currentSlides.LeaderAnimationEffect;
                if (!LeaderAnimationEffect.HasValue) {
                    this.cboAnimationEffect.SelectedIndex = -1;
                }
                else {
                    switch (LeaderAnimationEffect.GetValueOrDefault()) {
                        case TalsaLix.Enums.TWAnimationEffect.None:
                            this.cboAnimationEffect.SelectedIndex = 0;
                            break;
                        case TalsaLix.Enums.TWAnimationEffect.Bounce:
                            this.cboAnimationEffect.SelectedIndex = 1;
                            break;
                        case TalsaLix.Enums.TWAnimationEffect.Fade:
                            this.cboAnimationEffect.SelectedIndex = 2;
                            break;
                        case TalsaLix.Enums.TWAnimationEffect.FlyIn:
                            this.cboAnimationEffect.SelectedIndex = 3;
                            break;
                    }
                }
                // Preview is offered only for a single leader slide.
                this.btnPreview.Visibility = LeaderSlide == null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
            else
                this.pnlLeaderBoards.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Join slides get their own panel with the join code, QR code and channels options.
        /// </summary>
        private void UpdateJoinSlide() {
            int pollingResourceSlideCount = currentSlides.joinSlides.Count;
            if (pollingResourceSlideCount > 0) {
                this.pnlQuestion.Visibility = System.Windows.Visibility.Collapsed;
                this.pnlJoinSlide.Visibility = System.Windows.Visibility.Visible;
                this.chkShowJoinCode.IsChecked = currentSlides.ShowJoinCode;
                this.chkShowQRCode.IsChecked = currentSlides.ShowQRCode;
                this.chkShowChannels.IsChecked = currentSlides.ShowChannels;
            }
            else
                this.pnlJoinSlide.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Click, unlike Checked and Unchecked, is raised only by the user, so the IsChecked values
        /// set in UpdatePanel never come back through these Click handlers. With a single
        /// multiple-choice slide, UpdateAnswers recomputes the scoring panel together with advanced
        /// points; otherwise only true hides it.
        /// </summary>
        private void chkAnonymous_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.Anonymous = chkAnonymous.IsChecked;
            if (currentSlides.SoloMultipleChoiceSlide != null) {
                this.UpdateAnswers();
            }
            else {
                this.pnlInnerScoring.Visibility = chkAnonymous.IsChecked == true ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            }
        }
        private void chkFirstResponseOnly_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.FirstResponseOnly = chkFirstResponseOnly.IsChecked;
        }
        private void chkShowCorrectAnswer_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.ShowCorrectAnswers = chkShowCorrectAnswer.IsChecked;
        }
        /// <summary>
        /// The time panel is enabled for true and for null, as in UpdatePanel.
        /// </summary>
        private void chkUseCountdown_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.UseCountdownTimer = chkUseCountdown.IsChecked;
            this.pnlCountdownTime.IsEnabled = chkUseCountdown.IsChecked != false;
        }
        private void chkAutoStartCountdown_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.AutoStartCountdown = chkAutoStartCountdown.IsChecked;
        }
        /// <summary>
        /// Maps the sender to its answer index through chkAnswers and saves the slide immediately.
        /// It runs for user clicks and also when UpdateAnswers or btnClearCorrect_Click changes
        /// IsChecked.
        /// </summary>
        private void ChkAnswer_CheckedChanged(object sender, System.Windows.RoutedEventArgs e) {
            int index = this.chkAnswers.IndexOf((System.Windows.Controls.CheckBox)sender);
            currentSlides.SoloMultipleChoiceSlide.SetCorrect(index, ((System.Windows.Controls.CheckBox)sender).IsChecked.GetValueOrDefault());
            currentSlides.SoloMultipleChoiceSlide.Save();
            // Update the Clear Correct button
            this.btnClearCorrect.IsEnabled = currentSlides.SoloMultipleChoiceSlide.HasCorrect;
        }
        /// <summary>
        /// Radio buttons are hidden for multiple-response questions, so events that still reach
        /// them are ignored. When a radio button is unchecked, SetCorrect receives false for that
        /// answer.
        /// </summary>
        private void optAnswer_CheckedChanged(object sender, System.Windows.RoutedEventArgs e) {
            if (currentSlides.SoloMultipleChoiceSlide.IsMultipleResponse)
                return;
            int index = this.optAnswers.IndexOf((System.Windows.Controls.RadioButton)sender);
            currentSlides.SoloMultipleChoiceSlide.SetCorrect(index, ((System.Windows.Controls.RadioButton)sender).IsChecked.GetValueOrDefault());
            currentSlides.SoloMultipleChoiceSlide.Save();
            // Update the Clear Correct button
            this.btnClearCorrect.IsEnabled = currentSlides.SoloMultipleChoiceSlide.HasCorrect;
        }
        /// <summary>
        /// The value comes boxed in OriginalSource; anything that is not a double, including null,
        /// becomes 0 through GetValueOrDefault.
        /// </summary>
        private void txtMCPoints_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            if (currentSlides.SoloMultipleChoiceSlide == null)
                return;
            int index = this.txtMCPoints.IndexOf((System.Windows.Controls.TextBox)sender);
            currentSlides.SoloMultipleChoiceSlide.SetAnswerPoints(index, (e.OriginalSource as double?).GetValueOrDefault());
        }
        private void chkCaseSensitive_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.CaseSensitive = chkCaseSensitive.IsChecked;
        }
        private void chkRequireAllCorrect_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.RequireAllCorrect = chkRequireAllCorrect.IsChecked;
        }
        /// <summary>
        /// Index -1, the "Mixed" state set by UpdateMultichoice, writes nothing and skips the
        /// refresh; any other choice writes the type and rebuilds the pane.
        /// </summary>
        private void cboChartType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboChartType.SelectedIndex) {
                case 0:
                    currentSlides.ChartType = ValvoTia.TWChartType.VERTICAL;
                    break;
                case 1:
                    currentSlides.ChartType = ValvoTia.TWChartType.HORIZONTAL;
                    break;
                case 2:
                    currentSlides.ChartType = ValvoTia.TWChartType.DOUGHNUT;
                    break;
                case 3:
                    currentSlides.ChartType = ValvoTia.TWChartType.PIE;
                    break;
                case 4:
                    currentSlides.ChartType = ValvoTia.TWChartType.RESPONSESONLY;
                    break;
            }
            if (this.cboChartType.SelectedIndex != -1)
                this.UpdatePanel();
        }
        /// <summary>
        /// Item 0 turns chart bullets on and item 1 off; -1 writes nothing.
        /// </summary>
        private void cboChartLabels_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboChartLabels.SelectedIndex) {
                case 0:
                    currentSlides.UseBulletsOnChart = (true);
                    break;
                case 1:
                    currentSlides.UseBulletsOnChart = (false);
                    break;
            }
        }
        /// <summary>
        /// After the method changes, the numeric section is refreshed to switch between the range
        /// and single-value controls.
        /// </summary>
        private void cboNumericScoring_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboNumericScoring.SelectedIndex) {
                case 0:
                    currentSlides.SoloNumericResponseSlide.ScoringMethod = NumericResponseSlide.NumericScoringMethod.VALUE;
                    this.UpdateNumericResponse();
                    break;
                case 1:
                    currentSlides.SoloNumericResponseSlide.ScoringMethod = NumericResponseSlide.NumericScoringMethod.RANGE;
                    this.UpdateNumericResponse();
                    break;
            }
        }
        /// <summary>
        /// Item 0 is COUNT and item 1 PERCENT; -1 writes nothing.
        /// </summary>
        private void cboChartValue_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboChartValue.SelectedIndex) {
                case 0:
                    currentSlides.ChartValue = ValvoTia.ChartValueFormat.COUNT;
                    break;
                case 1:
                    currentSlides.ChartValue = ValvoTia.ChartValueFormat.PERCENT;
                    break;
            }
        }
        /// <summary>
        /// After the choice is written, the Set Colors button is shown or hidden by
        /// HasDefinedColors.
        /// </summary>
        private void cboChartColors_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboChartColors.SelectedIndex) {
                case 0:
                    currentSlides.ChartColors = ValvoTia.TWColorType.SCHEME;
                    break;
                case 1:
                    currentSlides.ChartColors = ValvoTia.TWColorType.CORRECTINCORRECT;
                    break;
                case 2:
                    currentSlides.ChartColors = ValvoTia.TWColorType.DEFINED;
                    break;
            }
            this.btnSetColors.Visibility = currentSlides.HasDefinedColors ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Items 0 to 2 map to AFTER_POLLING, DURING_POLLING and HIDE; -1 writes nothing.
        /// </summary>
        private void cboShowResults_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboShowResults.SelectedIndex) {
                case 0:
                    currentSlides.ResultDisplay = ValvoTia.TWResultDisplay.AFTER_POLLING;
                    break;
                case 1:
                    currentSlides.ResultDisplay = ValvoTia.TWResultDisplay.DURING_POLLING;
                    break;
                case 2:
                    currentSlides.ResultDisplay = ValvoTia.TWResultDisplay.HIDE;
                    break;
            }
        }
        /// <summary>
        /// With a single multiple-choice slide the answers are laid out again, so their labels
        /// follow the new style.
        /// </summary>
        private void cboBulletStyle_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboBulletStyle.SelectedIndex) {
                case 0:
                    currentSlides.BulletStyle = ValvoTia.TWBulletStyle.Zero_Based;
                    break;
                case 1:
                    currentSlides.BulletStyle = ValvoTia.TWBulletStyle.Numeric;
                    break;
                case 2:
                    currentSlides.BulletStyle = ValvoTia.TWBulletStyle.Alpha_Upper;
                    break;
                case 3:
                    currentSlides.BulletStyle = ValvoTia.TWBulletStyle.Alpha_Lower;
                    break;
            }
            if (currentSlides.SoloMultipleChoiceSlide != null)
                this.UpdateAnswers();
        }
        /// <summary>
        /// These buttons are shown only when SoloHotSpotSlide exists, as UpdateHotSpot arranges.
        /// </summary>
        private void btnInsertSpot_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.SoloHotSpotSlide.AddIndicator();
        }
        private void btnClearSpots_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.SoloHotSpotSlide.ClearIndicators();
        }
        /// <summary>
        /// Refreshes the whole pane, because the single-slide chart case in UpdatePanel depends on
        /// whether a chart exists.
        /// </summary>
        private void btnAddChart_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.InsertChart();
            this.UpdatePanel();
        }
        /// <summary>
        /// The dialog starts from the current colors, and they are replaced only when it returns
        /// true; cancelling leaves them unchanged.
        /// </summary>
        private void btnSetColors_Click(object sender, System.Windows.RoutedEventArgs e) {
            TalsaLix.Dialogs.DefinedColorsWindow dialog = new TalsaLix.Dialogs.DefinedColorsWindow(currentSlides.DefinedColors);
            if (dialog.ShowDialog() == true)
                currentSlides.DefinedColors = dialog.Colors;
        }
        /// <summary>
        /// Toggles the result slide: an existing one is deleted and the multiple-choice section
        /// refreshed; otherwise the insert prompt runs, and the whole pane is refreshed when it
        /// returns true.
        /// </summary>
        private void btnResultSlide_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (currentSlides.SoloMultipleChoiceSlide != null) {
                if (currentSlides.SoloMultipleChoiceSlide.ResultSlide != null) {
                    currentSlides.SoloMultipleChoiceSlide.ResultSlide.PPSlide.Delete();
                    this.UpdateMultichoice();
                }
                else {
                    if (TalsaLix.Dialogs.InsertResultSlideWindow.Prompt(currentSlides.SoloMultipleChoiceSlide))
                        this.UpdatePanel();
                }
            }
        }
        /// <summary>
        /// Toggles the closest-response slide: an existing one is deleted and the numeric section
        /// refreshed; otherwise a linked multiple-choice slide is created from the numeric slide.
        /// </summary>
        private void btnInsertWager_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (currentSlides.SoloNumericResponseSlide != null) {
                if (currentSlides.SoloNumericResponseSlide.WagerSlide != null) {
                    currentSlides.SoloNumericResponseSlide.WagerSlide.PPSlide.Delete();
                    this.UpdateNumericResponse();
                }
                else {
                    LinkedMultipleChoiceSlide.CreateSlide(currentSlides.SoloNumericResponseSlide);
                }
            }
        }
        /// <summary>
        /// Splits on ';', trims each part and drops blank ones, so "a; b;;\r\nc" becomes "a", "b",
        /// "c". The short-answer slide takes priority when both single slides exist.
        /// </summary>
        private void txtKeywords_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            if (currentSlides.SoloShortAnswerSlide != null) {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                string[] kwds = this.txtKeywords.Text.Split(';');
                foreach (string kwd in kwds) {
                    string s = kwd.Trim();
                    if (string.IsNullOrWhiteSpace(s) == false)
                        list.Add(s);
                }
                currentSlides.SoloShortAnswerSlide.Keywords = list;
            }
            else if (currentSlides.SoloWordCloudSlide != null) {
                System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
                string[] kwds = this.txtKeywords.Text.Split(';');
                foreach (string kwd in kwds) {
                    string s = kwd.Trim();
                    if (string.IsNullOrWhiteSpace(s) == false)
                        list.Add(s);
                }
                currentSlides.SoloWordCloudSlide.Keywords = list;
            }
        }
        /// <summary>
        /// An empty or invalid entry arrives as a non-double, and the cast makes it null, which is
        /// what the selection receives.
        /// </summary>
        private void txtPoints_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.CorrectPoints = (e.OriginalSource as double?);
        }
        private void txtIncorrectPoints_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.IncorrectPoints = (e.OriginalSource as double?);
        }
        /// <summary>
        /// The numeric section is refreshed after the accepted value is stored.
        /// </summary>
        private void txtCorrectValue_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.SoloNumericResponseSlide.AcceptableValue = (e.OriginalSource as double?);
            this.UpdateNumericResponse();
        }
        private void txtCountdownSeconds_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            // A missing value becomes 30 seconds, and the cast to int truncates toward zero, so
            // 12.9 is stored as 12.
            int value = (int)((e.OriginalSource as double?) ?? 30);
            currentSlides.CountdownTime = value;
        }
        /// <summary>
        /// Double.TryParse uses the current culture; "abc" or an empty string gives null and "3.5"
        /// gives 3.5 where '.' is the decimal separator.
        /// </summary>
        private double? DoubleOrNull(string text) {
            double value = 0;
            return Double.TryParse(text, out value) == true ? value : (double?)null;
        }
        /// <summary>
        /// Leaving the box writes the minimum at once instead of waiting for the next refresh, then
        /// reloads the section and clears the pending flag.
        /// </summary>
        private void txtMinimum_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            if (currentSlides.SoloNumericResponseSlide != null) {
                currentSlides.SoloNumericResponseSlide.MinValue = DoubleOrNull(this.txtMinimum.Text);
                this.UpdateNumericResponse();
                hasPendingMinChange = false;
            }
        }
        /// <summary>
        /// Same as txtMinimum_LostFocus, for the maximum.
        /// </summary>
        private void txtMaximum_LostFocus(object sender, System.Windows.RoutedEventArgs e) {
            if (currentSlides.SoloNumericResponseSlide != null) {
                currentSlides.SoloNumericResponseSlide.MaxValue = DoubleOrNull(this.txtMaximum.Text);
                this.UpdateNumericResponse();
                hasPendingMaxChange = false;
            }
        }
        /// <summary>
        /// Only marks the change; the text is parsed when it is written to the slide.
        /// </summary>
        private void txtMinimum_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            hasPendingMinChange = true;
        }
        private void txtMaximum_ValueChanged(object sender, System.Windows.RoutedEventArgs e) {
            hasPendingMaxChange = true;
        }
        /// <summary>
        /// The conversion is delegated to the selection and no refresh is made here.
        /// </summary>
        private void btnConvertToShortAnswer_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.ConvertToShortAnswer();
        }
        private void btnConvertToWordCloud_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.ConvertToWordCloud();
        }
        /// <summary>
        /// After the correct marks are cleared, the answer controls are laid out again; each box
        /// that becomes unchecked raises its CheckedChanged handler.
        /// </summary>
        private void btnClearCorrect_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.SoloMultipleChoiceSlide.ClearCorrect();
            this.UpdateAnswers();
        }
        /// <summary>
        /// Item 0 means 5 and item 1 means 10; any other non-negative index also writes 5, and -1
        /// writes nothing.
        /// </summary>
        private void cboDisplayCount_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboDisplayCount.SelectedIndex) {
                case 0:
                    currentSlides.ItemDisplayCount = (5);
                    break;
                case 1:
                    currentSlides.ItemDisplayCount = (10);
                    break;
                default:
                    if (this.cboDisplayCount.SelectedIndex != -1)
                        currentSlides.ItemDisplayCount = (5);
                    break;
            }
        }
        /// <summary>
        /// Preview is disabled for None and enabled for the three animated effects; -1 changes
        /// nothing.
        /// </summary>
        private void cboAnimationEffect_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (this.cboAnimationEffect.SelectedIndex) {
                case 0:
                    currentSlides.LeaderAnimationEffect = TalsaLix.Enums.TWAnimationEffect.None;
                    this.btnPreview.IsEnabled = false;
                    break;
                case 1:
                    currentSlides.LeaderAnimationEffect = TalsaLix.Enums.TWAnimationEffect.Bounce;
                    this.btnPreview.IsEnabled = true;
                    break;
                case 2:
                    currentSlides.LeaderAnimationEffect = TalsaLix.Enums.TWAnimationEffect.Fade;
                    this.btnPreview.IsEnabled = true;
                    break;
                case 3:
                    currentSlides.LeaderAnimationEffect = TalsaLix.Enums.TWAnimationEffect.FlyIn;
                    this.btnPreview.IsEnabled = true;
                    break;
            }
        }
        /// <summary>
        /// Keeps the warning label 5 units narrower than the panel, never below 0: a panel 200 wide
        /// gives 195, one 3 wide gives 0.
        /// </summary>
        private void pnlKeywords_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            this.lblKeywordsWarning.MaxWidth = Math.Max(0, e.NewSize.Width - 5);
        }
        /// <summary>
        /// Runs the host application's built-in "AnimationPreview" command through
        /// CommandBars.ExecuteMso.
        /// </summary>
        private void btnPreview_Click(object sender, System.Windows.RoutedEventArgs e) {
            ControlModule.powerPointApp.CommandBars.ExecuteMso("AnimationPreview");
        }
        /// <summary>
        /// These three options apply to join slides and are written straight to the selection.
        /// </summary>
        private void chkShowJoinCode_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.ShowJoinCode = chkShowJoinCode.IsChecked;
        }
        private void chkShowQRCode_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.ShowQRCode = chkShowQRCode.IsChecked;
        }
        private void chkShowChannels_Click(object sender, System.Windows.RoutedEventArgs e) {
            currentSlides.ShowChannels = chkShowChannels.IsChecked;
        }
        /// <summary>
        /// Stores the advanced-points choice on the single multiple-choice slide, reloads the
        /// overall points boxes from that slide, and lays the answers out again, switching between
        /// per-answer points and the shared scoring panel.
        /// </summary>
        private void chkShowAdvancedPoints_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (currentSlides.SoloMultipleChoiceSlide != null) {
                currentSlides.SoloMultipleChoiceSlide.UseAdvancedPoints = chkShowAdvancedPoints.IsChecked.GetValueOrDefault();
                this.txtPoints.Text = currentSlides.SoloMultipleChoiceSlide.CorrectPoints.ToString();
                this.txtIncorrectPoints.Text = currentSlides.SoloMultipleChoiceSlide.IncorrectPoints.ToString();
                this.UpdateAnswers();
            }
        }
    }
}
