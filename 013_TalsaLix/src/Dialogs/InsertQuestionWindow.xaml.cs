/*
 * Collects a custom polling question and its answer lines. The text-changed and selection handlers
 * call CheckEnabled, so Insert is enabled only when the question has text. The first two polling
 * types also require answers. Insert fills customQuestion from the text boxes and the selected
 * item's Tag, then closes without setting DialogResult. The caller reads the result from
 * customQuestion.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValvoTia;
using PelvoZo;

namespace TalsaLix.Dialogs
{
    public partial class InsertQuestionWindow
    {
        /// <summary>
        /// Stays null unless Insert is clicked, which is how a cancel can be told apart from an
        /// insert.
        /// </summary>
        internal UserSettings.CustomQuestion customQuestion;

        public InsertQuestionWindow()
        {
            InitializeComponent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            customQuestion = new UserSettings.CustomQuestion();
            customQuestion.questionText = txtQuestion.Text;
            customQuestion.name = customQuestion.questionText;

            customQuestion.slideType = ((ComboBoxItem)cboPollingType.SelectedItem).Tag.ToString();
            // Both of the first two items carry the MULTIPLE_CHOICE tag; only index 1 marks
            // multiple select.
            customQuestion.isMultipleSelect = cboPollingType.SelectedIndex == 1;

            // The whole text is trimmed and then split on CRLF, with empty entries dropped. For
            // example, "Yes\r\n\r\nNo\r\n" becomes ["Yes", "No"]. A line holding only spaces is
            // kept.
            var answers = txtAnswers.Text.Trim().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // At most the first ten lines are kept. The answers list stays null when no line
            // remains. The answers box is read even for types whose answer panel is hidden.
            for (int x = 0; x < answers.Length && x < 10; x++)
            {
                if (customQuestion.answers == null)
                    customQuestion.answers = new System.Collections.Generic.List<string>();

                customQuestion.answers.Add(answers[x]);
            }

            Close();
        }

        private void CheckEnabled()
        {
            // Polling types at index 0 and 1 need both question and answers; later types need only
            // the question.
            if (cboPollingType.SelectedIndex < 2)
                btnInsert.IsEnabled = !String.IsNullOrWhiteSpace(txtAnswers.Text) && !String.IsNullOrWhiteSpace(txtQuestion.Text);
            else
                btnInsert.IsEnabled = !String.IsNullOrWhiteSpace(txtQuestion.Text);
        }

        private void txtQuestion_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckEnabled();
        }

        private void txtAnswers_TextChanged(object sender, TextChangedEventArgs e)
        {
            CheckEnabled();
        }

        private void cboPollingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection event can fire while the XAML is still loading, before the panel field
            // is set.
            if (pnlAnswerOptions != null)
            {
                if (cboPollingType.SelectedIndex < 2)
                    pnlAnswerOptions.Visibility = Visibility.Visible;
                else
                    pnlAnswerOptions.Visibility = Visibility.Collapsed;

                CheckEnabled();
            }
        }
    }
}
