using CefSharp;
using Dojo360.UserInterface;
using Dojo360.Utilities;
using TalsaLix.Dialogs;
using DojoPolling;
using DojoPolling.Enums;
using DojoPolling.Models.Messages;
using HotSpotCanvas;
using Newtonsoft.Json;
using NLog;
using PollingSources;
using RemotePollLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using static TTChartEngine.TTChartResults;
using LorvoniaAnalytics;
using RenriBex;
using ValvoTia;
using ValvoTia.Session;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Utilities;
using PelvoZo;
using PelriZa.Models.QuestionModels;
using PelriZa.Servers;
using BelriDex;
using BelriDex.Dialogs;
using BelriDex.UserInterface.Behaviors;

namespace Dojo360.Dialogs
{
	/// <summary>
	/// Interaction logic for AnywhereWindow.xaml
	/// </summary>
	public partial class AnywhereWindow : Window, INotifyPropertyChanged, IResultSource
	{
		[DllImport("user32.dll", EntryPoint = "SetProcessDPIAware")]
		public static extern bool SetProcessDPIAware();

		/// <summary>
		/// Creates a new instance of the AnywhereWindow
		/// </summary>
		public AnywhereWindow()
		{
			this.InitializeComponent();

			// Without a title bar, the window can only be moved with the grab icon, which
			// Window_MouseDown handles.
			if (!SystemSettings.showShowbarTitlebar) this.WindowStyle = WindowStyle.None;

			this.timer.Tick += new EventHandler(this.Timer_Tick);
			// The 100 ms tick drives the response count, the countdown and live chart refresh for
			// as long as the window exists. Chart redraws are further limited by nextChartUpdate.
			this.timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			this.timer.Start();

			ContextMenu cMenu = this.Resources["PollingContextMenu"] as ContextMenu;

			// set the question limits on our context menu items
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse2") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 2);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse2") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 2);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse3") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 3);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse3") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 3);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse4") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 4);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse4") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 4);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse5") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 5);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse5") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 5);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse6") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 6);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse6") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 6);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse7") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 7);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse7") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 7);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse8") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 8);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse8") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 8);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse9") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 9);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse9") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 9);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuMultipleResponse10") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 10);
			(LogicalTreeHelper.FindLogicalNode(cMenu, "mnuSingleResponse10") as MenuItem).Header = string.Format(Translations.XAnswers, string.Empty, 10);

			// This static reference is cleared again in Window_Closed.
			WindowBehavior.SetParentWindow = this;
			// link up our receiver change handler
			RemotePollServer.StatusChanged += new EventHandler(this.RemotePollServer_StatusChanged);
			// StatusChanged fires only on later changes, so the receiver button is set to its
			// initial state here by a direct call.
			this.RemotePollServer_StatusChanged(null, null);

			// link up our number changed handlers
			PollingServer.Instance.ParticipantEventReceived += SessionInfoWindow_ParticipantEventReceived;
			// These handlers only queue UpdateConnectionInfo on the dispatcher, so the labels are
			// updated on the UI thread whatever thread raises the events.
			PollingServer.Instance.ParticipantConnected += SessionInfoWindow_ParticipantConnected;

			this.txtMinimum.AddHandler(TextBoxNumericInputBehavior.OnValueChangedEvent, new RoutedEventHandler(this.txtMinimum_ValueChanged));
			this.txtMaximum.AddHandler(TextBoxNumericInputBehavior.OnValueChangedEvent, new RoutedEventHandler(this.txtMaximum_ValueChanged));

			// pull in any saved state info
			this.countdownTime = UserSettings.CountdownTimeAW;

			// countdownTime is loaded before this, because UpdateCountdownState formats and fills
			// from it.
			this.UpdateConnectionInfo();

			this.UpdateCountdownState();

			if (SystemSettings.DebugMode) this.mnuDebug.Visibility = Visibility.Visible;
		}

		// RemotePoll
		/// <summary>
		/// status potentially changed, so set our controls accordingly
		/// </summary>
		private void RemotePollServer_StatusChanged(object sender, EventArgs e)
		{
			// remote poll supported (Windows & 64-bit .NET 4.7.2+
			if (RemotePollServer.IsSupported)
			{
				if (RemotePollServer.IsConnected)
				{
					this.lblReceiverIcon.Text = "\uF8DD";
				}
				else
				{
					this.lblReceiverIcon.Text = "\uE250";
				}

				this.btnReceivers.Visibility = Visibility.Visible;
			}
			else
			{
				// no Remote solutions available on this platform
				this.btnReceivers.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// whether we are asking for something or already accepting answers
		/// </summary>
		public bool IsPolling
		{
			get
			{
				// This is true from the moment a question starts being built, before ControlModule
				// has a pollingQuestion. That lets the STOP panel replace START straight away.
				return this.startingPolling || (ControlModule.pollingQuestion != null);
			}
		}
		/// <summary>
		/// whether we are idle
		/// </summary>
		public bool IsNotPolling
		{
			get
			{
				return !this.startingPolling && (ControlModule.pollingQuestion == null);
			}
		}
		/// <summary>
		/// whether we are in the middle of requesting info
		/// </summary>
		public bool StartingPolling
		{
			get
			{
				return this.startingPolling;
			}
			set
			{
				if (this.startingPolling != value)
				{
					this.startingPolling = value;

					// IsPolling and IsNotPolling both depend on this flag, so both bindings have
					// to be told when it changes.
					this.NotifyPropertyChanged("IsPolling");
					this.NotifyPropertyChanged("IsNotPolling");
				}
			}
		}

		/// <summary>
		/// whether we are showing the info or the charts
		/// </summary>
		public bool IsShowingCharts
		{
            get
            {
				return this._isShowingCharts;
            }

			set
            {
				if (this._isShowingCharts != value)
				{
					this._isShowingCharts = value;

					if (this._isShowingCharts)
					{
						this.lblShowHideChart.Text = Translations.Hide.ToUpper();

						// Unchecking raises btnCorrectAnswerMode_Unchecked, which sends any
						// pending correct-answer edits before the drawer content is redrawn.
						this.btnCorrectAnswerMode.IsChecked = false;
					}
					else
					{
						this.lblShowHideChart.Text = Translations.Show.ToUpper();
					}

					this.NotifyPropertyChanged("IsShowingCharts");
				}
			}
		}

		/// <summary>
		/// should we be displaying the session info
		/// </summary>
		public bool ShowSessionInfo
		{
			get
			{
				// bail if not loaded yet
				if (this.pnlSessionInfo == null) return true;

				// display session info if we're visible
				return (this.pnlInfo.Visibility == Visibility.Visible) && (this.pnlSessionInfo.Visibility == Visibility.Visible);
			}
		}

		/// <summary>
		/// used to raise the NotifyPropertyChanged event 
		/// and notify listeners to a change
		/// </summary>
		/// <param name="property">property changed</param>
		private void NotifyPropertyChanged(string property)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));

			// if the drawer state changed, let's re-adjust
			if (property == "ShowBottomDrawer")
			{
				this.AdjustDrawerCorners();
			}
		}

		/// <summary>
		/// grabbing the poll window and redrawing every so often
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			// Nothing updates until the first question is started. After a poll ends, the final
			// count and the countdown display keep refreshing.
			if (this.displayQuestion != null)
			{
				this.lblResponses.Text = this.displayQuestion.ResponderCount.ToString();

				if (ControlModule.pollingQuestion != null)
				{
					if (this.IsShowingCharts)
					{
						// Charts are redrawn only while a question is polling and the drawer is
						// open. Between redraws, nextChartUpdate limits the rate to 1 s or 5 s
						// depending on the question type.
						if (DateTime.Now > this.nextChartUpdate)
						{
							this.ShowResults(this.displayQuestion);
						}
					}
				}

				this.UpdateCountdown();
			}
		}

		/// <summary>
		/// Converts our System.Drawing.Image into an image that WPF can use
		/// </summary>
		/// <param name="myImage">the image to convert</param>
		/// <returns>the converted image to display</returns>
		private static BitmapSource GetImageStream(System.Drawing.Image myImage)
		{
			Bitmap bitmap = new Bitmap(myImage);
			// GetHbitmap creates a GDI handle that is not garbage-collected. It is deleted once
			// WPF has copied the pixels, or one handle would leak per redraw, which happens about
			// once a second while polling.
			IntPtr bmpPt = bitmap.GetHbitmap();
			BitmapSource bitmapSource =
			 System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
					bmpPt,
					IntPtr.Zero,
					Int32Rect.Empty,
					BitmapSizeOptions.FromEmptyOptions());

			//freeze bitmapSource and clear memory to avoid memory leaks
			bitmapSource.Freeze();
			Utilities.WindowsAPI.DeleteObject(bmpPt);

			return bitmapSource;
		}
	
		
		#region " showbar control "

		/// <summary>
		/// handle drag of window
		/// </summary>
		private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// just the left mouse
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				// make sure in drag region
				System.Windows.Point position = e.GetPosition(this.pnlGrabIcon);
				// Dragging starts only from inside the grab icon, so clicks on the buttons still
				// work as clicks.
				if ((position.X < this.pnlGrabIcon.ActualWidth) && (position.Y < this.pnlGrabIcon.ActualHeight))
				{
					// drag
					this.DragMove();
				}
			}
		}

		/// <summary>
		/// position window at showbar location
		/// </summary>
		private void PositionShowbar()
		{
			// position the window at the right
			Rect workingArea = System.Windows.SystemParameters.WorkArea;
			this.Left = workingArea.Right - this.Width;
			// default to top right
			this.Top = workingArea.Top;

			// game time!
			SystemSettings.RestoreWindowLocation(this);
		}

		/// <summary>
		/// keep the right-hand side stationary as we resize
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// SizeToContent changes the width when panels open or close. Shifting Left by the
			// difference keeps the right edge fixed. For example, growing from 300 to 420 moves
			// Left 120 to the left.
			this.Left = this.Left + (e.PreviousSize.Width - e.NewSize.Width);
		}

		/// <summary>
		/// move the showbar into the right spot
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// set shared static variable for value formatting
			ChartModule.chartValueFormat = UserSettings.ChartValueFormatAW;

			// position at right
			this.PositionShowbar();

			JoinWindow.ShowWindow();
		}

		/// <summary>
		/// Save window state when closing 
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.HideCorrectEditor();

			// if we're actively polling, end the polling session
			if (ControlModule.pollingQuestion != null)
			{
				this.EndPolling();
			}

			// close child windows
			ParticipantListWindow.CloseWindow();
			ChatWindow.CloseWindow();
			ResultsWindow.CloseWindow();
			JoinWindow.CloseWindow();

			// Cancel close if necessary
			if (!ControlModule.EndAnywhere(false))
			{
				e.Cancel = true;
			}
		}
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxWindow.PromptData p = MessageBoxWindow.PromptData.Create(Translations.EndSessionTitle, Translations.EndSessionMessage);

			p.MakeYesNo();

			p.ShowDialog();

			// yay or nays?
			if (p.Result == 0)
			{
				// close	
				this.Close();
			}
		}

		/// <summary>
		/// adjust corners for various configurations
		/// </summary>
		private void AdjustDrawerCorners()
		{
			Border border = null;

			// adjust corners of charts
			if (this.ShowSessionInfo)
			{
				// charts bar square
				if (this.pnlChartDrawer != null)
				{
					this.pnlChartDrawer.CornerRadius = new CornerRadius(0, 0, 0, 0);
				}
			}
			else
			{
				// make the bottom edge round
				if (this.pnlChartDrawer != null)
				{
					this.pnlChartDrawer.CornerRadius = new CornerRadius(0, 0, 8, 8);
				}
			}

			CornerRadius cRadius;

			// A chart drawer 2 px tall or less is treated as closed. With either the drawer or the
			// info panel shown, only the top corners of the bar are rounded.
			if ((this.pnlChartDrawer.ActualHeight > 2) || this.ShowSessionInfo)
			{
				// side bar
				this.pnlGrabIcon.CornerRadius = new CornerRadius(8, 0, 0, 0);
				this.btnCloseBorder.CornerRadius = new CornerRadius(0, 8, 0, 0);
				cRadius = new CornerRadius(0, 8, 0, 0);
			}
			else
			{
				// fully-rounded edges
				this.pnlGrabIcon.CornerRadius = new CornerRadius(8, 0, 0, 8);
				this.pnlShowbar.CornerRadius = new CornerRadius(0, 8, 8, 0);
				this.btnCloseBorder.CornerRadius = new CornerRadius(0, 8, 8, 0);
				cRadius = new CornerRadius(0, 8, 8, 0);
			}

			this.pnlShowbar.CornerRadius = cRadius;

			// When the bar is collapsed, the expand button is the right-most piece and takes the
			// rounded corners. When expanded, the close button does.
			if (this.btnExpand.Visibility == Visibility.Visible)
			{
				// The template part exists only once the template has been applied, so a null
				// border is skipped.
				border = this.btnExpand.Template.FindName("border", this.btnExpand) as Border;

				if (border != null)
				{
					border.CornerRadius = cRadius;
				}
			}
			else
			{
				border = this.btnExpand.Template.FindName("border", this.btnExpand) as Border;
				if (border != null)
				{
					border.CornerRadius = new CornerRadius(0);
				}
				this.btnCloseBorder.CornerRadius = cRadius;
			}
		}

		private void pnlChartDrawer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.AdjustDrawerCorners();
		}

		private void pnlInfo_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			this.AdjustDrawerCorners();
		}

		/// <summary>
		/// no longer needed
		/// </summary>
		private void Window_Closed(object sender, EventArgs e)
		{
			WindowBehavior.SetParentWindow = null;
		}
		#endregion

		#region " drawer "
		/// <summary>
		/// what type of chart to draw
		/// </summary>
		private ChartDisplayType chartDisplayType = ChartDisplayType.LIST;

		private void cboChartType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// to avoid NULL when drawing
			if (this.chartVertical.IsSelected)
			{
				this.chartDisplayType = ChartDisplayType.BAR;
			}
			else if (this.chartPie.IsSelected)
			{
				this.chartDisplayType = ChartDisplayType.PIE;
			}
			else if (this.chartList.IsSelected)
			{
				this.chartDisplayType = ChartDisplayType.LIST;
			}
			else if (this.chartWordCloud.IsSelected)
			{
				this.chartDisplayType = ChartDisplayType.WORD_CLOUD;
			}

			if (this.displayQuestion != null)
			{
				// don't overload with chart updates until the next question is posed
				this.ShowResults(this.displayQuestion);
			}
		}

		/// <summary>
		/// show the image chart that was rendered
		/// </summary>
		private void ShowChart(TWBaseQuestion question)
		{
			this.pnlChartTop.Visibility = Visibility.Visible;

			// grab the right set of results
			TWResults results;

			// The live results are used while this question is polling, and the final results are
			// used once it has ended.
			if (ControlModule.pollingQuestion == question)
			{
				results = question.LiveResults;
			}
			else
			{
				results = question.FinalResults;
			}

			switch (this.chartDisplayType)
			{
				case ChartDisplayType.BAR:
					// Bar and pie charts allow a redraw every second. The list and word-cloud
					// branches leave nextChartUpdate as the caller set it.
					this.nextChartUpdate = DateTime.Now.AddMilliseconds(1000);

					// get the pareto chart
					this.imgChart.Source = GetImageStream(ChartModule.CreateResultImage(results, question, new System.Drawing.Size(780, 540), this.btnCorrectAnswerMode.IsChecked ?? false, TWChartType.VERTICAL));
					this.imgChart.Visibility = Visibility.Visible;
					break;

				case ChartDisplayType.PIE:
					this.nextChartUpdate = DateTime.Now.AddMilliseconds(1000);
					// get the pie chart
					this.imgChart.Source = GetImageStream(ChartModule.CreateResultImage(results, question, new System.Drawing.Size(780, 540), this.btnCorrectAnswerMode.IsChecked ?? false, TWChartType.PIE));
					this.imgChart.Visibility = Visibility.Visible;
					break;

				case ChartDisplayType.LIST:
					// grid
					this.grdResults.Visibility = Visibility.Visible;

					this.grdResults.ShowResults(results);
					break;

				case ChartDisplayType.WORD_CLOUD:
					// get the wordcloud image
					this.imgChart.Source = GetImageStream(ChartModule.CreateWordcloudImage(results, question, new System.Drawing.Size(780, 580)));
					this.imgChart.Visibility = Visibility.Visible;

					// if it were something else, switch to the word cloud
					this.chartDisplayType = ChartDisplayType.WORD_CLOUD;
					break;

			}
		}

		/// <summary>
		/// enable some chart options
		/// </summary>
		private void SetChartOptions()
		{
			if (this.displayQuestion == null)
			{
				// nothing set so enable all
				this.chartVertical.Visibility =
				this.chartList.Visibility =
				this.chartPie.Visibility =
				this.chartWordCloud.Visibility = Visibility.Visible;
			}
			else
			{
				if ((this.displayQuestion.QuestionType == TWQuestionType.ShortAnswer) || (this.displayQuestion.QuestionType == TWQuestionType.NumericResponse))
				{
					// no bar or pie charts - just list or word cloud
					this.chartVertical.Visibility =
					this.chartPie.Visibility = Visibility.Collapsed;

					this.chartList.Visibility =
					this.chartWordCloud.Visibility = Visibility.Visible;

					// let's always start with wordcloud because it is pretty
					if ((this.displayQuestion.QuestionType == TWQuestionType.ShortAnswer) && ((TWShortAnswerQuestion)this.displayQuestion).IsWordcloud)
					{
						this.chartWordCloud.IsSelected = true;
					}
					else if (this.chartVertical.IsSelected || this.chartPie.IsSelected)
					{
						this.chartList.IsSelected = true;
					}
				}
				else
				{
					// all available
					this.chartVertical.Visibility =
					this.chartList.Visibility =
					this.chartPie.Visibility =
					this.chartWordCloud.Visibility = Visibility.Visible;

				}
			}
		}

		/// <summary>
		/// display the results of the current question
		/// </summary>
		/// <param name="question">question to show results for</param>
		private void ShowResults(TWBaseQuestion question)
		{
			// reset
			this.lblNoResults.Visibility = Visibility.Collapsed;
			this.imgChart.Visibility = Visibility.Collapsed;
			this.grdResults.Visibility = Visibility.Collapsed;
			this.hotspotCanvas.Visibility = Visibility.Collapsed;
			this.btnToggleValue.Visibility = Visibility.Collapsed;
			this.lblCorrectText.Visibility = Visibility.Collapsed;

			// check for results
			if ((question == null) || ((question.ResponderCount == 0) && (!this.IsPolling)))
			{
				this.lblNoResults.Visibility = Visibility.Visible;
				this.btnCorrectAnswerMode.Visibility = Visibility.Collapsed;
			}
			else
			{
				string keywords = string.Empty;

				// grab the correct results (live on active, final on completed)
				TWResults results;

				if (ControlModule.pollingQuestion == question)
				{
					results = question.LiveResults;
				}
				else
				{
					results = question.FinalResults;
				}

				switch (question.QuestionType)
				{
					case TWQuestionType.MultipleChoice:
						this.ShowChart(question);
						break;

					case TWQuestionType.ShortAnswer:
						// Short-answer and numeric charts refresh every 5 s. ShowChart shortens
						// this to 1 s only for bar or pie views.
						this.nextChartUpdate = DateTime.Now.AddMilliseconds(DEFAULT_LIVE_POLLING_DELAY);

						TWShortAnswerQuestion sa = (TWShortAnswerQuestion)question;

						// if wordcloud question, just show the updated chart
						if (sa.IsWordcloud)
						{
							// show the results
							this.ShowChart(question);
						}
						else
						{
							// show the results
							this.ShowChart(question);
						}

						// display keywords
						if ((sa.Keywords != null) && (sa.Keywords.Count > 0))
						{
							keywords = Translations.CorrectKeywordsX + " " + String.Join(";", sa.Keywords);
						}
						break;

					case TWQuestionType.NumericResponse:
						// update less often
						this.nextChartUpdate = DateTime.Now.AddMilliseconds(DEFAULT_LIVE_POLLING_DELAY);

						TWNumericResponseQuestion num = (TWNumericResponseQuestion)question;
						// write out as numeric, show chart and possible numbers
						this.ShowChart(question);

						// display keywords
						if (num.MinimumValue != null)
						{
							// Equal minimum and maximum are shown as one value. For example, 5 and
							// 5 give the value text, and 5 and 10 give the range "5 - 10".
							if (object.Equals(num.MaximumValue, num.MinimumValue))
							{
								keywords = Translations.CorrectValueX + " " + num.MinimumValue;
							}
							else
							{
								keywords = Translations.CorrectRangesX + " " + num.MinimumValue + " - " + num.MaximumValue;
							}
						}
						break;

					case TWQuestionType.HotSpot:
						// update less often
						this.nextChartUpdate = DateTime.Now.AddMilliseconds(1000);

						// draw the hotspot image
						System.Drawing.Image hotSpotImage = ChartModule.CreateHotspotImage(results, (TWHotSpotQuestionModel)question.baseModel, this.btnCorrectAnswerMode.IsChecked ?? false);

						// switch to list
						this.chartDisplayType = ChartDisplayType.LIST;

						// nope
						this.pnlChartTop.Visibility = Visibility.Collapsed;

						// write it out
						if (this.btnCorrectAnswerMode.IsChecked ?? false)
						{
							// draw answers on it
							this.hotspotCanvas.LoadData(hotSpotImage, ((TWHotSpotQuestion)this.displayQuestion).GetCorrectAnswerArea());
							this.hotspotCanvas.Visibility = Visibility.Visible;
						}
						else
						{
							// just show it
							this.imgChart.Source = GetImageStream(hotSpotImage);
							this.imgChart.Visibility = Visibility.Visible;
						}
						break;

					default:
						// update less often
						this.nextChartUpdate = DateTime.Now.AddMilliseconds(DEFAULT_LIVE_POLLING_DELAY);
						this.lblNoResults.Visibility = Visibility.Visible;
						break;
				}

				// tell the control module to display the results
				ControlModule.ShowResults(question);

				// display keyword info
				if (!string.IsNullOrEmpty(keywords))
				{
					// don't show for answer key
					if (!(this.btnCorrectAnswerMode.IsChecked ?? false))
					{
						this.lblCorrectText.Visibility = Visibility.Visible;
						this.lblCorrectText.Text = keywords;
					}
				}
			}
		}

		/// <summary>
		/// show the correct answer editor, set it up accordingly
		/// </summary>
		/// <param name="question"></param>
		private void ShowCorrectAnswerMode(TWBaseQuestion question)
		{
			// check for results
			if ((question == null) || ((question.ResponderCount == 0) && (!this.IsPolling)))
			{
				// probably a first question being displayed
				this.lblNoResults.Visibility = Visibility.Visible;
			}
			else
			{
				switch (question.QuestionType)
				{
					case TWQuestionType.MultipleChoice:
						// nothing to edit, actually
						break;

					case TWQuestionType.ShortAnswer:
						// mark this panel visible
						this.pnlCorrectData.Visibility = Visibility.Visible;

						// write out last keyword as an edit box to change
						this.pnlShortAnswer.Visibility = Visibility.Visible;
						// put in the first keyword, if there is one
						if ((this.resultQuestion.ShortAnswer.keywords != null) && (this.resultQuestion.ShortAnswer.keywords.Count > 0))
						{
							this.txtKeyword.Text = this.resultQuestion.ShortAnswer.keywords[0];
						}
						else
						{
							this.txtKeyword.Text = string.Empty;
						}
						break;

					case TWQuestionType.NumericResponse:
						// mark this panel visible
						this.pnlCorrectData.Visibility = Visibility.Visible;

						// mark as numeric
						this.pnlNumeric.Visibility = Visibility.Visible;

						TWNumericResponseQuestion num = (TWNumericResponseQuestion)question;
						// The editor is filled from the server copy, not from displayQuestion, so
						// it shows what was last saved.
						if (this.resultQuestion.Numeric.minimumValue != null)
						{
							this.txtMinimum.Text = this.resultQuestion.Numeric.minimumValue.ToString();
							// check for range
							if ((this.resultQuestion.Numeric.maximumValue != null) && !object.Equals(this.resultQuestion.Numeric.maximumValue, this.resultQuestion.Numeric.minimumValue))
							{
								this.txtMaximum.Text = this.resultQuestion.Numeric.maximumValue.ToString();
								this.optRange.IsChecked = true;
							}
							else
							{
								this.optValue.IsChecked = true;
							}
						}
						else
						{
							this.txtMinimum.Text = string.Empty;
							this.optValue.IsChecked = true;
						}
						break;

					case TWQuestionType.HotSpot:
						// mark this panel visible
						this.pnlCorrectData.Visibility = Visibility.Visible;

						// mark as hotspot
						this.pnlHotSpot.Visibility = Visibility.Visible;
						break;
				}
			}
		}
		#endregion

		#region " polling "

		/// <summary>
		/// start an active polling session
		/// </summary>
		/// <param name="newQuestion">question if there is one to display, null to just display question from dropdown menu</param>
		public void StartPolling(TWQuestionModel newQuestion = null)
		{
			this.HideCorrectEditor();

			this.StartingPolling = true;

			// pull in our starting question model
			if (newQuestion == null)
			{
				newQuestion = this.MakeSingleResponseQuestion(UserSettings.DefaultAnswerChoicesAW);
			}

			// anywhere - generate a guid
			newQuestion.guid = Guid.NewGuid().ToString().ToUpper().Replace("-", "");

			// grab our start question
			this.displayQuestion = ControlModule.StartPolling(newQuestion);

			// When ControlModule refuses to start, the flag is cleared and the method returns
			// early. questionIndex is not incremented, so the next question reuses the same
			// number.
			if (this.displayQuestion == null)
			{
				// didn't work
				this.StartingPolling = false;
				return;
			}
			TWAnalytics.PolledQuestion(this.displayQuestion.PollingId, TWQuestionModel.toContentQuestionType(this.displayQuestion), this.displayQuestion.Text.Length, false, displayQuestion.Anonymous, this.displayQuestion.HasImage, false);

			// set shared static variable for value formatting
			ChartModule.chartValueFormat = UserSettings.ChartValueFormatAW;

			this.nextChartUpdate = DateTime.Now;

			// prevent changes during polling
			this.mnuAnonymous.IsEnabled = false;
			this.SetChartOptions();

			this.UpdateCountdownState();

			// clear displayed results
			if (UserSettings.ResultsDisplayAW == TWResultDisplay.AFTER_POLLING)
			{
				this.IsShowingCharts = false;
			}
			else if (UserSettings.ResultsDisplayAW == TWResultDisplay.DURING_POLLING)
			{
				this.IsShowingCharts = true;
			}

			// increment question count
			this.questionIndex++;

			this.AdjustDrawerCorners();

			this.StartingPolling = false;
		}

		/// <summary>
		/// end active polling, display the results
		/// </summary>
		public void EndPolling()
		{
			TWBaseQuestion question = ControlModule.EndPolling();

			// only switch to charts if desired
			this.lblResponses.Text = question.FinalResults.responderCount.ToString();
			// With the drawer already open, the final results are redrawn. With the end setting,
			// the drawer is opened only now, once answers are closed.
			if (this.IsShowingCharts)
			{
				this.ShowResults(this.displayQuestion);
			}
			else if (UserSettings.ResultsDisplayAW == TWResultDisplay.AFTER_POLLING)
			{
				this.IsShowingCharts = true;
				this.ShowResults(this.displayQuestion);
			}
			this.ShowCorrectEditor();

			// enable anonymous toggle
			this.mnuAnonymous.IsEnabled = true;

			// The countdown is reset to the saved default, so the next question starts a fresh
			// timer.
			this.isCountdownActive = false;
			this.countdownTime = UserSettings.CountdownTimeAW;
			this.UpdateCountdownState();

			this.AdjustDrawerCorners();

			// handle our active polling change
			this.NotifyPropertyChanged("IsPolling");
			this.NotifyPropertyChanged("IsNotPolling");
		}

		/// <summary>
		/// create a question with X answers
		/// </summary>
		/// <param name="answerCount">number of answer choices to create</param>
		/// <returns>a questionModel to send to the session</returns>
		private TWQuestionModel MakeSingleResponseQuestion(int answerCount)
		{
			// store a BelviTro Question Model to send
			TWMultipleChoiceQuestionModel q = new TWMultipleChoiceQuestionModel();

			// question id
			q.questiontext =  string.Format(Translations.QuestionX, string.Empty, this.questionIndex);

			// set answer choices
			for (int i = 0; i < answerCount; i++) q.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(string.Format(Translations.AnswerX, string.Empty, (char)('A' + i))));

			// see if we need to send a screenshot
			if (UserSettings.SendScreenshotToParticipantsAW)
			{
				this.TakeScreenShot(q);
			}

			return q;
		}

		/// <summary>
		/// make a True False question
		/// </summary>
		/// <returns>a questionModel to send to the session</returns>
		private TWQuestionModel MakeTrueFalseQuestion()
		{
			// store a BelviTro Question Model to send
			TWMultipleChoiceQuestionModel q = new TWMultipleChoiceQuestionModel();

			// question id
			q.questiontext = string.Format(Translations.QuestionX, string.Empty, this.questionIndex);

			// set answer choices
			q.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(string.Format(Translations.True, string.Empty, 'A')));
			// The True and False strings are formatted the same way as AnswerX, with an empty
			// first argument and the letter as the second.
			q.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(string.Format(Translations.False, string.Empty, 'B')));

			// see if we need to send a screenshot
			if (UserSettings.SendScreenshotToParticipantsAW)
			{
				this.TakeScreenShot(q);
			}

			return q;
		}

		/// <summary>
		/// create a multiple-response question with X answers
		/// </summary>
		/// <param name="answerCount">number of answers to create</param>
		/// <returns>a questionModel to send to the session</returns>
		private TWQuestionModel MakeMultipleResponseQuestion(int answerCount)
		{
			// store a BelviTro Question Model to send
			TWMultipleChoiceQuestionModel q = new TWMultipleChoiceQuestionModel();

			// question id
			q.questiontext = string.Format(Translations.QuestionX, string.Empty, this.questionIndex);

			// multiple response limit
			q.responselimit = answerCount;

			// set answer choices
			for (int i = 0; i < answerCount; i++) q.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(string.Format(Translations.AnswerX, string.Empty, (char)('A' + i))));

			// see if we need to send a screenshot
			if (UserSettings.SendScreenshotToParticipantsAW)
			{
				this.TakeScreenShot(q);
			}

			return q;
		}

		/// <summary>
		/// create a short-answer question
		/// </summary>
		/// <returns>a questionModel to send to the session</returns>
		private TWQuestionModel MakeShortAnswerQuestion()
		{
			// store a BelviTro Question Model to send
			TWShortAnswerQuestionModel q = new TWShortAnswerQuestionModel();

			// question id
			q.questiontext = string.Format(Translations.QuestionX, string.Empty, this.questionIndex);

			// see if we need to send a screenshot
			if (UserSettings.SendScreenshotToParticipantsAW)
			{
				this.TakeScreenShot(q);
			}

			return q;
		}

		/// <summary>
		/// create a wordcloud (short answer) question
		/// </summary>
		/// <returns>a questionModel to send to the session</returns>
		private TWQuestionModel MakeWordcloudQuestion()
		{
			// store a BelviTro Question Model to send
			TWShortAnswerQuestionModel q = new TWShortAnswerQuestionModel();

			// genrate our guid because anywhere needs it
			q.guid = new Guid().ToString();

			// question id
			q.questiontext = string.Format(Translations.QuestionX, string.Empty, this.questionIndex);

			// set wordcloud
			q.wordcloud = true.ToLorvoniaBoolean();

			// see if we need to send a screenshot
			if (UserSettings.SendScreenshotToParticipantsAW)
			{
				this.TakeScreenShot(q);
			}

			return q;
		}

		/// <summary>
		/// Capture the screen and attach it to the question as a jpeg
		/// </summary>
		private System.Drawing.Image TakeScreenShot(TWQuestionModel newQuestion)
		{
			// set this for our platform
			SetProcessDPIAware();

			WindowState currentState = WindowState;

			// The working area of the monitor under this window excludes the taskbar, so only that
			// area is captured.
			System.Drawing.Rectangle bounds = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle((int)Left, (int)Top, (int)Width, (int)Height)).WorkingArea;

			// might have changed since position is a floating value,
			System.Drawing.Image large = new Bitmap(bounds.Width, bounds.Height);

			// calculate the largest we can be in the cropping rectangle given our constraints
			float scaleMax = Math.Min((float)TWHotSpotQuestion.MAX_HOTSPOT_WIDTH / (float)bounds.Width, (float)TWHotSpotQuestion.MAX_HOTSPOT_HEIGHT / (float)bounds.Height);

			// grab screenshot
			Graphics g = Graphics.FromImage(large);
            g.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size);
			large = RenriBex.DrawingCommon.ScaleImage(ref large, new System.Drawing.SizeF(scaleMax, scaleMax));

			// set back to current state
			WindowState = currentState;

			// set our image data
			using (MemoryStream ms = new MemoryStream())
			{
				// get a jpeg codec
				ImageCodecInfo myImageCodecInfo = ImageCodecInfo.GetImageEncoders().FirstOrDefault(x => x.FormatID == ImageFormat.Jpeg.Guid);

				// save it
				EncoderParameters myEncoderParameters = new EncoderParameters(1);
				// Screenshots are encoded as JPEG at quality 80.
				myEncoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);
				large.Save(ms, myImageCodecInfo, myEncoderParameters);

				newQuestion.imageData = ms.ToArray();
			}

			return large;
		}

		/// <summary>
		/// create a hotspot question
		/// </summary>
		/// <returns>a questionModel to send to the session</returns>
		private TWQuestionModel MakeHotspotQuestion()
		{
			// store a BelviTro Question Model to send
			TWHotSpotQuestionModel q = new TWHotSpotQuestionModel();

			// question id
			q.questiontext = string.Format(Translations.QuestionX, string.Empty, this.questionIndex);

			// hotspot requires a screenshot, just force it on
			ChartModule.hotspotImage = this.TakeScreenShot(q);

			return q;
		}

		/// <summary>
		/// create a numeric response question
		/// </summary>
		/// <returns>a questionModel to send to the session</returns>
		private TWQuestionModel MakeNumericResponseQuestion()
		{
			// store a BelviTro Question Model to send
			TWNumericResponseQuestionModel q = new TWNumericResponseQuestionModel();

			// question id
			q.questiontext = string.Format(Translations.QuestionX, string.Empty, this.questionIndex);

			// see if we need to send a screenshot
			if (UserSettings.SendScreenshotToParticipantsAW)
			{
				this.TakeScreenShot(q);
			}

			return q;
		}

		#endregion

		#region " buttons "
		/// <summary>
		/// play/stop
		/// </summary>
		private void btnPlay_Click(object sender, RoutedEventArgs e)
		{
			if (ControlModule.pollingQuestion == null)
			{
				this.StartPolling();
			}
			else
			{
				// stop it!
				this.EndPolling();
			}
		}

		/// <summary>
		/// start a multiple-response question
		/// </summary>
		private void mnuMultipleResponse_Clicked(object sender, RoutedEventArgs e)
		{
			MenuItem mnu = (MenuItem)sender;
			int numAnswers = 0;

			// The answer count comes from the menu item name, so "mnuSingleResponse10" gives 10.
			// Renaming an item changes or breaks its count, and a suffix that does not parse
			// starts nothing.
			string num = mnu.Name.Replace("mnuMultipleResponse", "");
			if (Int32.TryParse(num, out numAnswers))
			{
				this.StartingPolling = true;
				this.StartPolling(this.MakeMultipleResponseQuestion(numAnswers));
			}
		}

		/// <summary>
		/// start a single-response question
		/// </summary>
		private void mnuSingleResponse_Clicked(object sender, RoutedEventArgs e)
		{
			MenuItem mnu = (MenuItem)sender;
			int numAnswers = 0;

			string num = mnu.Name.Replace("mnuSingleResponse", "");
			
			if (Int32.TryParse(num, out numAnswers))
			{
				this.StartingPolling = true;
				this.StartPolling(this.MakeSingleResponseQuestion(numAnswers));
			}
		}

		/// <summary>
		/// start a true/false question
		/// </summary>
		private void mnuTrueFalse_Click(object sender, RoutedEventArgs e)
		{
			this.StartingPolling = true;
			this.StartPolling(this.MakeTrueFalseQuestion());
		}

		/// <summary>
		/// start a short/answer qestion
		/// </summary>
		private void mnuShortAnswer_Click(object sender, RoutedEventArgs e)
		{
			this.StartingPolling = true;
			this.StartPolling(this.MakeShortAnswerQuestion());
		}

		/// <summary>
		/// start a wordcloud (short answer) qestion
		/// </summary>
		private void mnuWordcloud_Click(object sender, RoutedEventArgs e)
		{
			this.StartingPolling = true;
			this.StartPolling(this.MakeWordcloudQuestion());
		}

		/// <summary>
		/// start a hotspot question
		/// </summary>
		private void mnuHotspot_Click(object sender, RoutedEventArgs e)
		{
			// wait a moment for the context menu to retract so it can be screenshotted
			DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Send);
			timer.Tick += (s, args) =>
			{
				// take a screenshot
			  this.StartPolling(this.MakeHotspotQuestion());

				// stop listening
				((DispatcherTimer)s).Stop();
			};
			timer.Interval = TimeSpan.FromMilliseconds(150);
			timer.Start();
		}

		/// <summary>
		/// start a numeric response qestion
		/// </summary>
		private void mnuNumeric_Click(object sender, RoutedEventArgs e)
		{
			this.StartingPolling = true;
			this.StartPolling(this.MakeNumericResponseQuestion());
		}

		/// <summary>
		/// open the pop-up menu
		/// </summary>
		private void btnPlayMore_Click(object sender, RoutedEventArgs e)
		{
			this.btnPlayMore.ContextMenu.PlacementTarget = this.btnPlayMore;
			this.btnPlayMore.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

			this.btnPlayMore.ContextMenu.IsOpen = true;
		}

		/// <summary>
		/// open the pop-up menu
		/// </summary>
		private void btnMore_Click(object sender, RoutedEventArgs e)
		{
			this.btnMore.ContextMenu.PlacementTarget = this.btnMore;
			this.btnMore.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

			this.btnMore.ContextMenu.IsOpen = true;
		}
		#endregion

		#region " countdown "
		/// <summary>
		/// current countdown time
		/// </summary>
		private int countdownTime = 30;

		/// <summary>
		/// when the countdown timer ends
		/// </summary>
		private DateTime countdownEndTime = DateTime.MinValue;

		/// <summary>
		/// whether a countdown timer is active
		/// </summary>
		private bool isCountdownActive = false;

		/// <summary>
		/// Adds or removes time to countdown as appropriate
		/// </summary>
		/// <param name="modifier">amount of time to add (or remove, for negative numbers)</param>
		private void UpdateCountdown(int modifier = 0)
		{
			// This branch also runs on every Timer_Tick with a modifier of 0, not only for the +10
			// and -10 buttons.
			if (this.isCountdownActive)
			{
				// While the countdown is running, +10 and -10 move the end time, and the remaining
				// seconds are worked out again from the clock.
				this.countdownEndTime = this.countdownEndTime.AddSeconds(modifier);

				// Ceiling rounds a part-second up, so 29.2 s left shows as 30 and the display
				// reaches 0 only when the time has run out.
				this.countdownTime = (int)Math.Ceiling((this.countdownEndTime - DateTime.Now).TotalSeconds);

				if (modifier != 0) TWAnalytics.CountdownModified();
			}
			else
			{
				// While the countdown is paused, only the stored seconds change.
				this.countdownTime += modifier;
			}

			// Remaining time never goes below 0. For example, -10 with 5 s left gives 0. A poll is
			// ended only while the countdown is actually running.
			if (this.countdownTime <= 0)
			{
				this.countdownTime = 0;

				// based on the countdown ending
				if ((ControlModule.pollingQuestion != null) && (this.isCountdownActive))
				{
					this.EndPolling();
				}
			}

			TimeSpan timeSpan = new TimeSpan(0, 0, this.countdownTime);
			this.txtCountdownTime.Text = timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");

			// The fill fraction compares the remaining time with the saved default. For example,
			// 15 s left of a 30 s default gives 0.5, so the left half is green.
			double fraction = (double)this.countdownTime / (double)UserSettings.CountdownTimeAW;
			// basically anything above and beyond this time will be drawn solid
			fraction = Math.Min(1, fraction);

			// Stops 1 and 2 sit at the same offset, so the colour changes with a hard edge instead
			// of a gradient.
			this.brshCountdown.GradientStops[1].Offset = fraction;
			this.brshCountdown.GradientStops[2].Offset = fraction;
		}

		/// <summary>
		/// Updates the UI based on post-activity countdown time
		/// </summary>
		private void UpdateCountdownState()
		{
			// can't refresh if we're mid-question, obviously
			if (ControlModule.pollingQuestion == null)
			{
				// When no question is polling, the countdown controls are disabled, so the time
				// can only be changed or started during a poll.
				this.pnlCountdown.IsEnabled = false;
				this.icoPlayTimer.Visibility = Visibility.Visible;
				this.icoPauseTimer.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.pnlCountdown.IsEnabled = true;
			}

			if (this.isCountdownActive)
			{
				this.icoPlayTimer.Visibility = Visibility.Visible;
				this.icoPauseTimer.Visibility = Visibility.Collapsed;

				this.brshCountdown.GradientStops[1].Offset = 0;
				this.brshCountdown.GradientStops[2].Offset = 0;
			}
			else
			{
				this.icoPlayTimer.Visibility = Visibility.Collapsed;
				this.icoPauseTimer.Visibility = Visibility.Visible;
			}

			// UpdateCountdown sets the text and the fill for the current state after the icons are
			// chosen.
			this.UpdateCountdown();

			this.pnlCountdown.Visibility = Visibility.Visible;

			// handle our drawer shadow changes
			this.NotifyPropertyChanged("ShowBottomDrawer");
		}

		/// <summary>
		/// Hides countdown timer
		/// </summary>
		private void HideCountdownTimer()
		{
			this.isCountdownActive = false;
			this.pnlCountdown.Visibility = Visibility.Collapsed;
			
			// handle our drawer shadow changes
			this.NotifyPropertyChanged("ShowBottomDrawer");
		}

		/// <summary>
		/// Starts the countdown timer
		/// </summary>
		private void StartCountdown()
		{
			this.countdownEndTime = DateTime.Now.AddSeconds(this.countdownTime);
			// A countdown only becomes active while a question is polling. The panel is disabled
			// when idle, so this is normally reached only during a poll.
			this.isCountdownActive = (ControlModule.pollingQuestion != null);

			this.UpdateCountdownState();
		}

		/// <summary>
		/// remove ten seconds from the countdown
		/// </summary>
		private void btnRemoveCountdownTime_Click(object sender, RoutedEventArgs e)
		{
			this.UpdateCountdown(-10);
		}

		/// <summary>
		/// add 10 seconds to the countdown
		/// </summary>
		private void btnAddCountdownTime_Click(object sender, RoutedEventArgs e)
		{
			this.UpdateCountdown(10);
		}

		/// <summary>
		/// start or stop timer
		/// </summary>
		private void btnCountdown_Click(object sender, RoutedEventArgs e)
		{
			// start or stop the countdown timer.
			if (this.isCountdownActive)
			{
				this.isCountdownActive = false;
				this.UpdateCountdownState();
			}
			else
			{
				this.StartCountdown();
			}
		}
		#endregion

		#region " menu "

		private void mnuSettings_Click(object sender, RoutedEventArgs e)
		{
			SettingsWindow settings = new SettingsWindow(ControlModule.AppVersion,
																ControlModule.AppDirectory,
																false,
																true);
			settings.ShowDialog();

			// if we're not actively polling, let's update ourselves
			if (!this.IsPolling)
			{
				this.countdownTime = UserSettings.CountdownTimeAW;
				this.UpdateCountdownState();
			}

			// set shared static variable for value formatting
			ChartModule.chartValueFormat = UserSettings.ChartValueFormatAW;
			// With no question shown yet, this only shows "No results".
			this.ShowResults(this.displayQuestion);
		}

		private void mnuFeedback_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://feedback.example/board");
		}

		/// <summary>
		/// Toggle anonymous polling
		/// </summary>
		private void mnuAnonymous_Click(object sender, RoutedEventArgs e)
		{
			ControlModule.isAnonymous = !ControlModule.isAnonymous;

			// update labels
			if (ControlModule.isAnonymous)
			{
				this.mnuAnonymous.Header = Translations.DisableAnonymous;
				this.lblResponsesText.Text = Translations.Anonymous;

				// handle our drawer shadow changes
				this.NotifyPropertyChanged("ShowBottomDrawer");
			}
			else
			{
				this.mnuAnonymous.Header = Translations.EnableAnonymous;
				this.lblResponsesText.Text = Translations.Responses;

				// handle our drawer shadow changes
				this.NotifyPropertyChanged("ShowBottomDrawer");
			}
		}

		/// <summary>
		/// open the responses window
		/// </summary>
		private void mnuResponses_Click(object sender, RoutedEventArgs e)
		{
			ResultsWindow.ShowWindow();
		}

		/// <summary>
		/// open the participants window
		/// </summary>
		private void mnuParticipants_Click(object sender, RoutedEventArgs e)
		{
			ParticipantListWindow.ShowWindow();
		}

		/// <summary>
		/// open the chat window
		/// </summary>
		private void mnuChat_Click(object sender, RoutedEventArgs e)
		{
			ChatWindow.ShowWindow();
		}

		/// <summary>
		/// open the join window
		/// </summary>
		private void mnuJoin_Click(object sender, RoutedEventArgs e)
		{
			JoinWindow.ShowWindow();
		}

		/// <summary>
		/// collapse to just the topbar
		/// </summary>
		private void btnCollapse_Click(object sender, RoutedEventArgs e)
		{
			// Closing the drawer first unchecks correct-answer mode, so any edits are sent before
			// the panels collapse.
			this.IsShowingCharts = false;
			this.btnExpand.Visibility = Visibility.Visible;
			this.btnCollapse.Visibility = Visibility.Collapsed;

			this.btnReceivers.Visibility = Visibility.Collapsed;
			this.btnChart.Visibility = Visibility.Collapsed;
			this.btnClose.Visibility = Visibility.Collapsed;
			this.btnMore.Visibility = Visibility.Collapsed;

			this.pnlChartDrawer.Visibility = Visibility.Collapsed;
			this.pnlInfo.Visibility = Visibility.Collapsed;

			this.AdjustDrawerCorners();
		}

		/// <summary>
		/// expand to whole thing
		/// </summary>
		private void btnExpand_Click(object sender, RoutedEventArgs e)
		{
			this.btnExpand.Visibility = Visibility.Collapsed;
			this.btnCollapse.Visibility = Visibility.Visible;

			// only show if we actually can
			this.btnReceivers.Visibility = RemotePollServer.IsSupported ? Visibility.Visible : Visibility.Collapsed;
			this.btnChart.Visibility = Visibility.Visible;
			this.btnClose.Visibility = Visibility.Visible;

			this.btnPlayMore.Visibility = Visibility.Visible;

			this.btnMore.Visibility = Visibility.Visible;

			this.lblPlayText.Visibility = Visibility.Visible;
			this.btnStopMore.Visibility = Visibility.Visible;
			this.lblStopText.Visibility = Visibility.Visible;

			this.pnlChartDrawer.Visibility = Visibility.Visible;
			this.pnlInfo.Visibility = Visibility.Visible;
			this.lblResponsesText.Visibility = Visibility.Visible;

			this.lblResponses.Margin = new Thickness(0);

			this.AdjustDrawerCorners();
		}

		/// <summary>
		/// open or close the results drawer
		/// </summary>
		private void btnChart_Click(object sender, RoutedEventArgs e)
		{
			this.IsShowingCharts = !this.IsShowingCharts;
		}

		/// <summary>
		/// open the remote receivers window
		/// </summary>
		private void btnReceivers_Click(object sender, RoutedEventArgs e)
		{
			ConnectionSettingsWindow receivers = new ConnectionSettingsWindow();
			receivers.ShowDialog();
		}

		/// <summary>
		/// update our session info
		/// </summary>
		private void SessionInfoWindow_ParticipantConnected(ParticipantConnectedMessage message)
		{
			// update in main thread at first opportunity
			this.Dispatcher.BeginInvoke(new NoArgDelegate(this.UpdateConnectionInfo));
		}

		/// <summary>
		/// update our session info
		/// </summary>
		private void SessionInfoWindow_ParticipantEventReceived(ParticipantMessage newEvent)
		{
			// update in main thread at first opportunity
			this.Dispatcher.BeginInvoke(new NoArgDelegate(this.UpdateConnectionInfo));
		}

		/// <summary>
		/// update our session info when the receiver list changes
		/// </summary>
		private void Receivers_ListChanged(object sender, ListChangedEventArgs e)
		{
			this.UpdateConnectionInfo();
		}

		/// <summary>
		/// show session update info
		/// </summary>
		public void UpdateConnectionInfo()
		{
			// connected
			if (PollingServer.Instance.ConnectedToSession)
			{
				this.lblClassName.Text = string.Format(Translations.ClassX, string.Empty, PollingServer.Instance.ClassName);

				this.lblActiveParticipants.Text = PollingSession.ParticipantCount.ToString();

				// set our color
				if (PollingServer.Instance.IsWebSocketConnected)
				{
					// The class name turns green while the web socket is connected and red
					// otherwise.
					this.lblClassName.Background = this.Resources["LightSuccess"] as SolidColorBrush;
				}
				else
				{
					this.lblClassName.Background = this.Resources["LightDanger"] as SolidColorBrush;
				}

				this.pnlChannels.Visibility = Visibility.Collapsed;
			}
			else
			{
				this.lblClassName.Text = Translations.NotConnected;
				this.lblChannels.Visibility = Visibility.Collapsed;
			}
		}
		#endregion

		#region " correct answer mode "

		private void btnCorrectAnswerMode_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// The server copy must be fetched before ShowCorrectAnswerMode runs, because that
				// method fills the editor fields from resultQuestion rather than from
				// displayQuestion.
				resultQuestion = ResultsServer.Instance.GetSessionQuestion(ControlModule.resultsSessionId, PollingServer.Instance.CurrentQuestionId);
				ShowResults(this.displayQuestion);
				ShowCorrectAnswerMode(this.displayQuestion);
			}
			catch (Exception)
            {
				// resultQuestion is cleared before unchecking so that the Unchecked handler, which
				// this raises, finds nothing to save and sends no edits.
				resultQuestion = null;

				// just don't do it
				btnCorrectAnswerMode.IsChecked = false;
			}
		}

		private void btnCorrectAnswerMode_Unchecked(object sender, RoutedEventArgs e)
		{
			// resultQuestion is only set once the server copy was fetched in the Checked handler,
			// so edits are sent only for a question that was loaded.
			if (resultQuestion != null)
			{
				SetAnswerCorrectness(this.displayQuestion);
			}
			// Setting the property to null hides the hover rectangle as well as clearing it.
			this.hoveredAnswer = null;
			this.resultQuestion = null;

			pnlCorrectData.Visibility = Visibility.Collapsed;
			
			// MC data a no-op
			pnlNumeric.Visibility = Visibility.Collapsed;
			pnlHotSpot.Visibility = Visibility.Collapsed;
			pnlShortAnswer.Visibility = Visibility.Collapsed;

			ShowResults(this.displayQuestion);
		}

		private void SetAnswerCorrectness(TWBaseQuestion question)
		{
			try
			{
				switch (question.QuestionType)
				{
					case TWQuestionType.MultipleChoice:
						TWMultipleChoiceQuestion mc = (TWMultipleChoiceQuestion)question;

						// Answers are matched by index, so this assumes the local answers and the
						// server answers are in the same order and the server list is at least as
						// long; otherwise the index throws and the catch shows the failure
						// message.
						for (int i = 0; i < mc.answers.Count; i++)
						{
							mc.answers[i].valuetype = this.resultQuestion.MultipleChoice.answers[i].isCorrect ? TWQuestionModel.TTValueType.Correct : TWQuestionModel.TTValueType.Incorrect;
						}
						break;
					case TWQuestionType.ShortAnswer:
						TWShortAnswerQuestion saq = (TWShortAnswerQuestion)question;

						string kw = txtKeyword.Text.Trim();
						if (!string.IsNullOrEmpty(kw))
						{
							// Only one keyword is kept. Saving replaces any earlier keyword list
							// with this single entry, and a blank box clears the keywords.
							resultQuestion.ShortAnswer.keywords = new List<string>();
							resultQuestion.ShortAnswer.keywords.Add(kw);
							saq.Keywords = resultQuestion.ShortAnswer.keywords;
						}
						else
						{
							resultQuestion.ShortAnswer.keywords = null;
							saq.Keywords = null;
						}
						break;
					case TWQuestionType.NumericResponse:
						TWNumericResponseQuestion nq = (TWNumericResponseQuestion)question;

						// minimum value only is okay
						if (resultQuestion.Numeric.correctValue == null)	{
							resultQuestion.Numeric.correctValue = new NumericCorrectValue();			
						}

						resultQuestion.Numeric.correctValue.min = nq.MinimumValue;
						resultQuestion.Numeric.correctValue.max = nq.MaximumValue;

						// normalizing
						resultQuestion.Numeric.adjustCorrectValues();

						// transfer normalized values
						nq.MinimumValue = this.resultQuestion.Numeric.minimumValue;
						nq.MaximumValue = this.resultQuestion.Numeric.maximumValue;
						break;
					case TWQuestionType.HotSpot:
						TWHotSpotQuestion hq = (TWHotSpotQuestion)question;

						// using the canvas area for reference
						if (this.hotspotCanvas.Areas.shapes.Count > 0)
						{
							resultQuestion.HotSpot.correctAnswerRectangles = new List<CorrectAnswerRectangles>();
							foreach (TWHotSpotQuestionModel.HotSpotRectangle rect in this.hotspotCanvas.Areas.shapes)
							{
								CorrectAnswerRectangles tweCorrectAnswerRectangle = new CorrectAnswerRectangles();
								tweCorrectAnswerRectangle.topLeft = new HotSpotPoint(rect.topLeft);
								tweCorrectAnswerRectangle.bottomRight = new HotSpotPoint(rect.bottomRight);
								resultQuestion.HotSpot.correctAnswerRectangles.Add(tweCorrectAnswerRectangle);
							}
							hq.SetCorrectAnswerArea(this.hotspotCanvas.Areas);
						}
						else
						{
							// An empty canvas sends null rectangles, so the question is saved with
							// no correct area. The local question still receives the empty area
							// list.
							resultQuestion.HotSpot.correctAnswerRectangles = null;
							hq.SetCorrectAnswerArea(this.hotspotCanvas.Areas);
						}
						break;
				}

				// must set points on the resultQuestion, otherwise it will be 0
				this.resultQuestion.SetPoints(UserSettings.CorrectPointsAW);

				// The local question takes the same points as the server copy, so the charts and
				// the server agree.
				question.Points = this.resultQuestion.points.GetValueOrDefault();

				switch (question.QuestionType)
				{
					case TWQuestionType.MultipleChoice:
						ResultsServer.Instance.EditMultipleChoiceQuestion(ControlModule.resultsSessionId, this.resultQuestion.MultipleChoice);
						break;
					case TWQuestionType.ShortAnswer:
						ResultsServer.Instance.EditShortAnswerQuestion(ControlModule.resultsSessionId, this.resultQuestion.ShortAnswer);
						break;
					case TWQuestionType.NumericResponse:
						ResultsServer.Instance.EditNumericResponseQuestion(ControlModule.resultsSessionId, this.resultQuestion.Numeric);
						break;
					case TWQuestionType.HotSpot:
						ResultsServer.Instance.EditHotSpotQuestion(ControlModule.resultsSessionId, this.resultQuestion.HotSpot);
						break;
				}
			}
			catch (Exception) {
				MessageBoxWindow.ShowMessage(Translations.SetCorrectMessage, Translations.SetCorrectFailed);
			}
		}

		// numeric input responses
		private void optValue_Checked(object sender, RoutedEventArgs e)
		{
			optRange.IsChecked = false;
			this.txtMaximum.Visibility = Visibility.Collapsed;
			lblTo.Visibility = Visibility.Collapsed;
		}

		private void optRange_Checked(object sender, RoutedEventArgs e)
		{
			optValue.IsChecked = false;
			// A new range starts with zero width. For example, a minimum of 5 gives 5 - 5 until
			// the maximum is edited.
			this.txtMaximum.Text = txtMinimum.Text;
			this.txtMaximum.Visibility = Visibility.Visible;
			lblTo.Visibility = Visibility.Visible;
		}

		private void txtMinimum_ValueChanged(object sender, RoutedEventArgs e)
		{
			((TWNumericResponseQuestion)this.displayQuestion).MinimumValue = (e.OriginalSource is double) ? (double?)e.OriginalSource : null;
		}

		private void txtMaximum_ValueChanged(object sender, RoutedEventArgs e)
		{
			((TWNumericResponseQuestion)this.displayQuestion).MaximumValue = (e.OriginalSource is double) ? (double?)e.OriginalSource : null;
		}

		private void imgChart_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// to strip the correct answer toggle
			if ((this.btnCorrectAnswerMode.IsChecked ?? false) && (this._hoverAnswer != null))
			{
				// Only the bar and pie images set _hoverAnswer, so in this branch the displayed
				// question is taken to be multiple choice.
				var questionModel = (TWMultipleChoiceQuestion)this.displayQuestion;
				var answerIndex = 0;

				foreach (var answer in questionModel.answers)
				{
					// unset answers count as incorrect
					if (answer.valuetype == TWQuestionModel.TTValueType.NoValue)
					{
						answer.valuetype = TWQuestionModel.TTValueType.Incorrect;
					}
					
					// toggle
					if (answer.guid == this._hoverAnswer.guid)
					{
						// The toggle is based on the correctness captured when the hover began,
						// not on the answer's current valuetype.
						answer.valuetype = this._hoverAnswer.isCorrect ? TWQuestionModel.TTValueType.Incorrect : TWQuestionModel.TTValueType.Correct;

					}
					// The server copy is matched by position, so answerIndex has to advance once
					// for every local answer, whether or not it was toggled.
					this.resultQuestion.MultipleChoice.answers[answerIndex].isCorrect = (answer.valuetype == TWQuestionModel.TTValueType.Correct);
					answerIndex++;
				}

				// force recalc and show results
				this.displayQuestion.RecalculateResults();
				this.ShowResults(this.displayQuestion);
			}
		}

		/// <summary>
		/// keep track of what we're hovering onto see if we should show correct possibility
		/// </summary>
		private void imgChart_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// to strip the correct answer toggle
			if (this.btnCorrectAnswerMode.IsChecked ?? false)
			{
				System.Windows.Point imagePositionPercent = e.GetPosition(this.imgChart);

				// see if any of them are hovered over
				TTChartResult hoveredResult = ChartModule.FindResultAtPoint(new PointF((float)(imagePositionPercent.X / this.imgChart.ActualWidth), (float)(imagePositionPercent.Y / this.imgChart.ActualHeight)));

				this.hoveredAnswer = hoveredResult;
			}
		}

		/// <summary>
		/// set our currently hovered answer
		/// </summary>
		private TTChartResult hoveredAnswer
		{
			set
            {
				// bail if no change
				if ((this._hoverAnswer == null) && (value == null)) return;

				// changes in state?
				if ((this._hoverAnswer == null) && (value != null))
				{
					// mouse entering region
					this._hoverAnswer = value;
				}
				else if ((this._hoverAnswer != null) && (value == null))
				{
					// mouse left region
					this._hoverAnswer = null;
				}
				else if (this._hoverAnswer.isCorrect != value.isCorrect)
				{
					// correctness changed
					this._hoverAnswer = value;
				}
				else if (this._hoverAnswer.answerBox != value.answerBox)
				{
					// new rectangle region to possibly be correct
					this._hoverAnswer = value;
				}
				else
				{
					// no change
					return;
				}

				// redraw
				this.DrawCorrectPossibility();
			}
		}

		private TTChartResult _hoverAnswer = null;

		/// <summary>
		/// draw a region indicating where to click to mark the area as correct or not
		/// </summary>
		private void DrawCorrectPossibility()
		{
			if (_hoverAnswer != null)
            {
				// answerBox holds fractions of the image, so they are scaled back to pixels. For
				// example, Left 0.25 on a 390 px wide image gives a 97.5 px margin.
				Thickness updatedMargin = new Thickness(_hoverAnswer.answerBox.Value.Left * imgChart.ActualWidth, _hoverAnswer.answerBox.Value.Top * imgChart.ActualHeight, 0, 0);

				// adjust overlay to the size of the underlying
				rectCorrectArea.Margin = updatedMargin;
				rectCorrectArea.Width = _hoverAnswer.answerBox.Value.Width * imgChart.ActualWidth;
				rectCorrectArea.Height = _hoverAnswer.answerBox.Value.Height * imgChart.ActualHeight;

				rectCorrectArea.Visibility = Visibility.Visible;
			}
			else
            {
				rectCorrectArea.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// clear correct answer highlighting when we leave the window
		/// </summary>
		private void Window_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// Clearing the hover when the mouse leaves the window hides the overlay, so it does
			// not linger over the chart.
			this.hoveredAnswer = null;
		}

		/// <summary>
		/// swap between showing value & answer percentage from numbers to both (or back)
		/// </summary>
		private void btnToggleValue_Click(object sender, RoutedEventArgs e)
		{
			// set shared static variable for value formatting
			if (ChartModule.chartValueFormat == ChartValueFormat.COUNT)
			{
				ChartModule.chartValueFormat = ChartValueFormat.PERCENT;
			}
			else
			{
				ChartModule.chartValueFormat = ChartValueFormat.COUNT;
			}
			this.ShowResults(this.displayQuestion);
		}

		/// <summary>
		/// show correct answer editor
		/// </summary>
		private void ShowCorrectEditor()
		{
			// don't show given attributes
			if ((this.displayQuestion != null) && (this.displayQuestion.ResponderCount > 0))
			{
				this.btnCorrectAnswerMode.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// hide correct answer editor
		/// </summary>
		private void HideCorrectEditor()
		{
			this.btnCorrectAnswerMode.Visibility = Visibility.Collapsed;
			// Unchecking here raises the Unchecked handler, so correct-answer edits are sent
			// before a new poll starts or the window closes.
			this.btnCorrectAnswerMode.IsChecked = false;
		}
		#endregion

		#region " hotspot "

		/// <summary>
		/// insert another hotspot placeholder at 0,0
		/// </summary>
		private void btnAddHotspot_Click(object sender, RoutedEventArgs e)
		{
			this.hotspotCanvas.InsertArea();
		}

		/// <summary>
		/// clear all hotspots
		/// </summary>
		private void btnClear_Click(object sender, RoutedEventArgs e)
		{
			this.hotspotCanvas.Areas = null;
		}
		#endregion

		private void grdResults_PageChangedEvent()
		{
			ControlModule.ShowResults(this.displayQuestion);
		}

		private const int DEFAULT_LIVE_POLLING_DELAY = 5000;
		private const int MULTIPLE_CHOICE_LIVE_POLLING_DELAY = 1000;

		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		private TWBaseQuestion displayQuestion = null;
		private int questionIndex = 1;
		private bool _isShowingCharts = false;
		private bool startingPolling = false;

		private DateTime nextChartUpdate = DateTime.MinValue;
		private DispatcherTimer timer = new DispatcherTimer();

		/// <summary>
		/// question as stored on the results server, used while editing correct answers
		/// </summary>
		private BaseQuestion resultQuestion;

		public event PropertyChangedEventHandler PropertyChanged;

		private delegate void NoArgDelegate();

		#region IResultSource Implementation

		/// <summary>
		/// return the number of responders in a single page view
		/// </summary>
		public int PageSize
		{
			get
			{
				// The responses grid always shows 10 responders per page, starting from the first.
				return 10;
			}
		}

		/// <summary>
		/// starting responder index
		/// </summary>
		public int ResultsIndex
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// get percentage or value display
		/// </summary>
		public ChartValueFormat ChartValue
		{
			get
			{
				return ChartModule.chartValueFormat;
			}
		}

		/// <summary>
		/// whether to show correct answers
		/// </summary>
		public bool ShowCorrectAnswers
		{
			get
			{
				// The chart source never asks for correct answers to be highlighted.
				// Correct-answer mode passes its flag to ChartModule directly instead.
				return false;
			}
		}

		/// <summary>
		/// get chart display type 
		/// </summary>
		public ChartDisplayType ChartDisplay
		{
			get
			{
				return this.chartDisplayType;
			}
		}

		/// <summary>
		/// list of chart colors
		/// </summary>
		/// <param name="results">results source for colors</param>
		/// <returns>the List color list, by answer choice, for this chart</returns>
		public List<System.Drawing.Color> ChartColors(TWResults results)
		{
			// ignore results
			return new List<System.Drawing.Color>(PelvoZo.UserSettings.DefaultChartColors);
		}
		#endregion

		/// <summary>
		/// show debugger
		/// </summary>
		private void mnuDebug_Click(object sender, RoutedEventArgs e)
		{
			// Called from the UI thread, so this passes the UI SynchronizationContext for the
			// debug window to post back to.
			BelriDex.Dialogs.DebugWindow.ShowWindow(SynchronizationContext.Current, false);
		}

		/// <summary>
		/// launch the remote poll source for the current session
		/// </summary>
		private void mnuRemotePoll_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Sources.StartRemotePoll(PollingServer.Instance.JoinCode);
			}
			catch (Exception)
			{
			}
		}
	}
}
