/*
 * Pages through the questions polled in the session one slide at a time, alongside the session's
 * learners. The static methods create, show or close one shared instance, and build a new one once
 * the old window's presentation source is gone. The current slide's question is exposed through
 * the Question dependency property so bindings update. UpdateSlide is the one place that sets it
 * together with the slide text and the navigation buttons.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using ValvoTia;
using ValvoTia.Session;
using ValvoTia.ZenriVex;

namespace TalsaLix.Dialogs {
	public partial class ResultsWindow : BelriDex.LorvoniaWindow {
		#region Singleton
		private static ResultsWindow _instance = null;
		public static new bool IsShowing() {
			if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed) {
				return false;
			}
			return true;
		}
		public static new void ToggleWindow() {
			if (IsShowing()) {
				CloseWindow();
			} else {
				ShowWindow();
			}
		}
		public static new void ShowWindow() {
			if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed) {
				_instance = new ResultsWindow();
			}
			_instance.Show();
			_instance.Activate();
		}
		public static new void CloseWindow() {
			if (_instance != null) {
				_instance.Close();
				_instance = null;
			}
		}
		#endregion

		/// <summary>
		/// Registered as a dependency property so bound elements refresh whenever UpdateSlide
		/// assigns a new question.
		/// </summary>
		public static readonly DependencyProperty QuestionProperty = DependencyProperty.Register("Question", typeof(TWBaseQuestion), typeof(ResultsWindow), new UIPropertyMetadata());
		public TWBaseQuestion Question {
			get { return (TWBaseQuestion)GetValue(QuestionProperty); }
			set { SetValue(QuestionProperty, value); }
		}

		public ResultsWindow() {
			InitializeComponent();
			// Bind the Learners datasource to the ListView.
			lstResponders.ItemsSource = PollingSession.Learners;

			slideIndex = PollingSession.PolledQuestions.Count - 1;
			UpdateSlide();
			PollingSession.PolledQuestions.CollectionChanged += PolledQuestions_CollectionChanged;
		}

		#region Methods
		private void PolledQuestions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Any change to the polled question collection jumps to the newest slide instead of
			// keeping the current position.
			slideIndex = PollingSession.PolledQuestions.Count - 1;
			UpdateSlide();
		}
		/// <summary>
		/// An empty collection clears the question and disables both buttons. Otherwise the index
		/// is clamped at 0 and the buttons follow the position: with 3 questions, index 2 shows
		/// "Slide 3 of 3" with Previous enabled and Next disabled.
		/// </summary>
		private void UpdateSlide() {
			if (PollingSession.PolledQuestions.Count == 0) {
				txtSlideIndex.Text = "No Polled Questions";
				txtSlideType.Text = "";
				Question = null;
				btnNext.IsEnabled = false;
				btnPrev.IsEnabled = false;
				return;
			} else {
				if (slideIndex < 0) {
					slideIndex = 0;
				}
				btnPrev.IsEnabled = (slideIndex > 0);
				btnNext.IsEnabled = (slideIndex < PollingSession.PolledQuestions.Count - 1);
				txtSlideIndex.Text = String.Format("Slide {0} of {1}", slideIndex + 1, PollingSession.PolledQuestions.Count);
				Question = PollingSession.PolledQuestions[slideIndex];
				txtSlideType.Text = Question.QuestionTypeLabel;
			}
		}
		private int slideIndex = 0;
		private void btnPrev_Click(object sender, RoutedEventArgs e) {
			slideIndex--;
			if (slideIndex < 0) {
				slideIndex = 0;
			}
			UpdateSlide();
		}

		private void btnNext_Click(object sender, RoutedEventArgs e) {
			slideIndex++;
			if (slideIndex >= PollingSession.PolledQuestions.Count) {
				slideIndex = PollingSession.PolledQuestions.Count - 1;
			}
			UpdateSlide();
		}
		#endregion Methods
	}
}
