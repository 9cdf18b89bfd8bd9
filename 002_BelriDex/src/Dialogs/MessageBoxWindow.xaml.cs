/*
 * Shows a message box with one or two buttons, an optional body text area and an optional suppress
 * checkbox, all set up through a PromptData that also carries the answer back. PromptData can show
 * the window modally or modelessly. It keeps the window in its instance field so repeated calls
 * reuse it, and the window's Closed handler clears that field. The static ShowMessage helpers
 * build a prompt with a single Ok button and show it modally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using BelriDex.UserInterface.Behaviors;
// ReSharper disable InconsistentNaming

namespace BelriDex.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageBoxWindow.xaml
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        /// <summary>
        /// Result is 0 for the first button and 1 for the second, and stays -1 if the window closes
        /// any other way. SuppressState follows the checkbox while the window is shown.
        /// </summary>
        public class PromptData
        {
            public List<String> Options = new List<string>();
            public int Result = -1;
            public bool ShowSuppress = false;
            public bool SuppressState = false;
            public Action<TextBlock> PromptBuilder = null;
            public string Title;
            public string Prompt;
            public string Body;
            public bool TopMost;
            public bool PreventClose;

            /// <summary>
            /// Set by Show and ShowDialog so repeated calls reuse one window; Hide and closing the
            /// window clear it.
            /// </summary>
            public MessageBoxWindow instance;
            /// <summary>
            /// Recorded only when a new window is created, not on later calls that reuse the same
            /// one.
            /// </summary>
            public DateTime showTime;

            public static PromptData Create(string title, string prompt)
            {
                // The collection initializer adds to the Options list that already exists, so each
                // Create result starts with exactly one Ok option.
                return new PromptData { Title = title, Prompt = prompt, Options = { Translations.Ok } };
            }

            public static PromptData Create(string title, string prompt, string body)
            {
                return new PromptData { Title = title, Prompt = prompt, Body = body, Options = { Translations.Ok } };
            }

            public static PromptData Create(string title, Action<TextBlock> promptBuilder)
            {
                return new PromptData { Title = title, PromptBuilder = promptBuilder, Options = { Translations.Ok } };
            }

            public void MakeYesNo()
            {
                Options.Clear();
                Options.Add(Translations.Yes);
                Options.Add(Translations.No);
            }

            public void MakeOkCancel()
            {
                Options.Clear();
                Options.Add(Translations.Ok);
                Options.Add(Translations.Cancel);
            }

            public void ShowDialog()
            {
                if (instance == null)
                {
                    instance = new MessageBoxWindow(this);
                    WindowBehavior.TrySetOwner(instance);
                    showTime = DateTime.Now;
                }
                // Calling ShowDialog on a window that is already showing throws in WPF.
                instance.ShowDialog();
            }

            public void Show()
            {
                if (instance == null)
                {
                    instance = new MessageBoxWindow(this);
                    WindowBehavior.TrySetOwner(instance);
                    showTime = DateTime.Now;
                }
                // Show is modeless and returns at once, so Result is still -1 here and must be
                // read later.
                instance.Show();
            }

            public void Hide()
            {
                if (instance != null)
                {
                    // Clearing the field means the next Show or ShowDialog builds a new window
                    // rather than reshowing this hidden one.
                    instance.Hide();
                    instance = null;
                }
            }
        }

        private PromptData myData;

        public static void ShowMessage(string message, string title)
        {
            PromptData.Create(title, message).ShowDialog();
        }

        public static void ShowMessageWithBody(string message, string title, string body)
        {
            PromptData.Create(title, message, body).ShowDialog();
        }

        public static void ShowMessage(Action<TextBlock> promptBuilder, string title)
        {
            PromptData.Create(title, promptBuilder).ShowDialog();
        }

        public static void Link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The link's absolute URI goes to Process.Start, and marking the event handled stops
            // the hyperlink from navigating by itself.
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(sInfo);

            e.Handled = true;
        }

        protected MessageBoxWindow(PromptData prompt)
        {
            InitializeComponent();
            this.Title = prompt.Title;
            // A PromptBuilder takes precedence and can fill the TextBlock with inlines; Prompt is
            // used only when no builder is set.
            if (prompt.PromptBuilder != null)
                prompt.PromptBuilder(lblDescription);
            else
                lblDescription.Text = prompt.Prompt;

            if (prompt.ShowSuppress == false)
            {
                this.chkSuprress.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.chkSuprress.IsChecked = prompt.SuppressState;
            }

            if (string.IsNullOrEmpty(prompt.Body))
            {
                this.txtBody.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.txtBody.Text = prompt.Body;
                this.txtBody.Visibility = Visibility.Visible;
            }

            // One option hides the second button and two options label both buttons; any other
            // count leaves the buttons as the XAML defines them.
            if (prompt.Options.Count == 1)
            {
                this.btnSecond.Visibility = Visibility.Collapsed;
                this.btnFirst.Content = prompt.Options[0];
            }
            else if (prompt.Options.Count == 2)
            {
                this.btnFirst.Content = prompt.Options[0];
                this.btnSecond.Content = prompt.Options[1];
            }
            if (prompt.TopMost)
                this.Topmost = true;
            myData = prompt;
            // A closed WPF window cannot be shown again, so dropping the reference lets PromptData
            // create a fresh one.
            Closed += (sender, e) => prompt.instance = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With PreventClose set, title-bar and keyboard closes are cancelled until a button
            // has set Result.
            if(myData.PreventClose && myData.Result == -1)
                e.Cancel = true;
        }

        private void btnFirst_Click(object sender, RoutedEventArgs e)
        {
            myData.Result = 0;
            Close();
        }

        private void btnSecond_Click(object sender, RoutedEventArgs e)
        {
            myData.Result = 1;
            Close();
        }

        /// <summary>
        /// Wired to Checked and Unchecked, so SuppressState follows the box.
        /// </summary>
        private void chkSuprress_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and an indeterminate (null) state is stored as false.
            myData.SuppressState = chkSuprress.IsChecked.GetValueOrDefault();
        }
    }
}
