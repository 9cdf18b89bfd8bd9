/*
 * Displays one participant's answer to one question as text plus a correct, incorrect or
 * no-response indicator. A change of the Question dependency property, or of the data context,
 * runs OnQuestionChanged. It looks up the participant's Response, subscribes to its
 * PropertyChanged and to the question's OnAddedResponse, then paints the panels once.
 * Response_PropertyChanged does all painting from the stored response field, so later edits to the
 * response, or a newly added one, repaint through the same path. Anonymous questions short-circuit
 * to the text "Anonymous" with the indicator panels hidden.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ValvoTia.Session;
using ValvoTia.ZenriVex;

namespace BelriDex.Components {
    public partial class ResponseComponent : UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        /// <summary>
        /// Response currently watched; kept so its PropertyChanged handler can be detached before
        /// another one is looked up.
        /// </summary>
        private Response response;
        private string displayResponse;
        public string DisplayResponse {
            get => displayResponse;
            set {
                displayResponse = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayResponse"));
            }
        }

        /// <summary>
        /// The change callback is what makes assigning a question refresh the display.
        /// </summary>
        public static readonly DependencyProperty QuestionProperty = DependencyProperty.Register("Question", typeof(TWBaseQuestion), typeof(ResponseComponent), new PropertyMetadata(new PropertyChangedCallback(OnQuestionChangedCallback)));
        public TWBaseQuestion Question {
            get => (TWBaseQuestion)this.GetValue(QuestionProperty);
            set => this.SetValue(QuestionProperty, value);
        }

        /// <summary>
        /// Registered without a change callback, so setting the participant alone does not refresh;
        /// a refresh needs a later Question or data-context change.
        /// </summary>
        public static readonly DependencyProperty ParticipantProperty = DependencyProperty.Register("Participant", typeof(SessionParticipant), typeof(ResponseComponent));
        public SessionParticipant Participant {
            get => (SessionParticipant)this.GetValue(ParticipantProperty);
            set => this.SetValue(ParticipantProperty, value);
        }
        #endregion

        private static void OnQuestionChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            (sender as ResponseComponent)?.OnQuestionChanged();
        }

        public ResponseComponent() {
            InitializeComponent();
        }

        public void OnQuestionChanged() {
            if (Question != null) {
                // Anonymous questions stop listening for new responses and show no indicator, so
                // no per-participant response is looked up.
                if (Question.Anonymous) {
                    DisplayResponse = "Anonymous";
                    pnlNoResponse.Visibility = Visibility.Collapsed;
                    pnlCorrect.Visibility = Visibility.Collapsed;
                    pnlIncorrect.Visibility = Visibility.Collapsed;
                    Question.OnAddedResponse -= Question_OnAddedResponse;
                    return;
                } else {
                    Question.OnAddedResponse += Question_OnAddedResponse;
                }
            }

            // Both are needed to look up a response; without either, the current display is left
            // as it was.
            if (Participant == null || Question == null) {
                return;
            }
            // Detach from the previous response first so it no longer repaints this control after
            // the swap.
            if (response != null) {
                response.PropertyChanged -= Response_PropertyChanged;
            }
            response = Question.GetResponse(Participant.id);
            if (response != null) {
                response.PropertyChanged += Response_PropertyChanged;
                // Paint immediately with null arguments; the handler ignores them and reads the
                // response field.
                Response_PropertyChanged(null, null);
            } else {
                // No response recorded yet: show only the no-response panel until OnAddedResponse
                // supplies one.
                DisplayResponse = "";
                pnlNoResponse.Visibility = Visibility.Visible;
                pnlCorrect.Visibility = Visibility.Collapsed;
                pnlIncorrect.Visibility = Visibility.Collapsed;
                lblResponse.Visibility = Visibility.Collapsed;
            }
        }

        private void Question_OnAddedResponse(TWBaseQuestion question, SessionParticipant participant, Response response) {
            // The question may raise this for any participant, so only reference-equal matches for
            // this control are taken.
            if (participant == this.Participant && question == this.Question) {
                this.response = response;
                this.response.PropertyChanged += this.Response_PropertyChanged;
                this.Response_PropertyChanged(null, null);
            }
        }

        private void Response_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(Question == null) {
                return;
            }

            // Anonymity is rechecked here because this runs on every response change, not only
            // after OnQuestionChanged.
            if (Question.Anonymous) {
                DisplayResponse = "Anonymous";
                pnlNoResponse.Visibility = Visibility.Collapsed;
                pnlCorrect.Visibility = Visibility.Collapsed;
                pnlIncorrect.Visibility = Visibility.Collapsed;
                lblResponse.Visibility = Visibility.Collapsed;
                return;
            }

            // A Response object can exist without an answer; it is then shown the same as having
            // no response.
            if (!response.hasResponse) {
                DisplayResponse = "";
                pnlNoResponse.Visibility = Visibility.Visible;
                pnlCorrect.Visibility = Visibility.Collapsed;
                pnlIncorrect.Visibility = Visibility.Collapsed;
                lblResponse.Visibility = Visibility.Collapsed;
                return;
            }
            lblResponse.Visibility = Visibility.Visible;
            DisplayResponse = response.ShortResponseString;
            pnlNoResponse.Visibility = Visibility.Collapsed;
            // isCorrect is a nullable bool: null hides both panels, true shows the correct panel,
            // false shows the incorrect one.
            if (response.isCorrect == null) {
                pnlCorrect.Visibility = Visibility.Collapsed;
                pnlIncorrect.Visibility = Visibility.Collapsed;
            } else if (response.isCorrect.GetValueOrDefault()) {
                pnlCorrect.Visibility = Visibility.Visible;
                pnlIncorrect.Visibility = Visibility.Collapsed;
            } else {
                pnlCorrect.Visibility = Visibility.Collapsed;
                pnlIncorrect.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reruns the full lookup so a participant or question arriving through the data context is
        /// picked up.
        /// </summary>
        private void DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.OnQuestionChanged();
        }
    }
}
