/*
 * Shows a modal single-button text prompt whose PromptData carries both the request and the
 * answer. Callers fill a PromptData, call its ShowDialog, and read Input and Result from the same
 * object once the dialog returns. The window copies the title, prompt, initial text and first
 * option into its controls, keeps the PromptData, and writes back into it when the action button
 * is pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BelriDex.UserInterface.Behaviors;

namespace BelriDex.Dialogs
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window
    {
        /// <summary>
        /// Relorvonia false from an action keeps the dialog open and leaves Result unchanged.
        /// </summary>
        public delegate bool InputAction(PromptData data);

        public class PromptData
        {
            public List<String> Options = new List<string>();
            public List<InputAction> Actions = new List<InputAction>();
            public string Title;
            public string Prompt;
            public bool TopMost;
            public int Result = -1;
            public string Input;
            public bool PreventClose;

            public static PromptData Create(string title, string prompt, string actionText = null)
            {
                var data = new PromptData
                {
                    Title = title,
                    Prompt = prompt
                };
                // A null actionText falls back to the translated Ok label, so Create always leaves
                // exactly one option, which the constructor needs.
                if (actionText == null)
                    data.Options.Add(Translations.Ok);
                else
                    data.Options.Add(actionText);
                return data;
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
                InputDialog dialog = new InputDialog(this);
                WindowBehavior.TrySetOwner(dialog);
                dialog.ShowDialog();
            }
        }

        private PromptData myData;

        public InputDialog(PromptData prompt)
        {
            InitializeComponent();
            this.Title = prompt.Title;
            this.lblDescription.Text = prompt.Prompt;
            this.txtInput.Text = prompt.Input;
            // The window reads only the first option and the first action; an empty Options list
            // makes this index throw.
            this.btnAction.Content = prompt.Options[0];
            if (prompt.TopMost)
                this.Topmost = true;
            myData = prompt;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With PreventClose set, every close attempt is cancelled until the action button has
            // set Result to 0.
            if(myData.PreventClose && myData.Result == -1)
                e.Cancel = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            myData.Result = -1;
            Close();
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // Input is stored before the action runs so the action can check it; if the action
            // returns false, Input keeps the new text while Result stays -1.
            myData.Input = this.txtInput.Text;
            if (myData.Actions.Count >= 1)
            {
                if (myData.Actions[0](myData) == false)
                    return;
            }

            myData.Result = 0;
            Close();
        }

    }
}
