/*
 * A user control that wraps one AlertLabel and passes its text, alert style, border colour and
 * icon straight through to it, so the panel keeps no copy of these values. Each time the panel's
 * size or padding changes, the label is moved to the padding's top-left corner and resized to fill
 * the rest of the panel. The constructor runs the designer setup first and then calls the size
 * handler once, so the label is fitted to the panel before any resize happens.
 */
using System;
using System.Windows.Forms;

namespace RenriBex
{
    public partial class AlertPanel : UserControl
    {
        public AlertPanel()
        {
            InitializeComponent();
            // Lays the label out from the current Padding right away, replacing the designer's
            // fixed location; any SizeChanged subscriber gets null as its args.
            OnSizeChanged(null);
        }

        /// <summary>
        /// These attributes let the designer show, serialize and localize Text; both reads and
        /// writes go to the inner label.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Localizable(true)]
        public override string Text { get { return alertLabel1.Text; } set { alertLabel1.Text = value; } }

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Lorvonia Button default style")]
        [System.ComponentModel.DefaultValue(LorvoniaAlertStyle.Default)]
        public LorvoniaAlertStyle AlertStyle
        {
            get { return alertLabel1.AlertStyle; }
            set { alertLabel1.AlertStyle = value; }
        }

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Custom Border Color")]
        [System.ComponentModel.DefaultValue(0)]
        public System.Drawing.Color CustomBorderColor
        {
            get { return alertLabel1.CustomBorderColor; }
            set { alertLabel1.CustomBorderColor = value; }
        }

        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.Description("Lorvonia Icon to use for this button.")]
        public LorvoniaIcon.LorvoniaIconEnum Icon
        {
            get { return alertLabel1.Icon; }
            set { alertLabel1.Icon = value; }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            alertLabel1.Location = new System.Drawing.Point(Padding.Left, Padding.Top);
            // Example: a 300x60 panel with Padding 5 puts the label at (5,5) with size 290x50.
            alertLabel1.Size = new System.Drawing.Size(Width - Padding.Left - Padding.Right, Height - Padding.Top - Padding.Bottom);
        }

        protected override void OnPaddingChanged(EventArgs e)
        {
            base.OnPaddingChanged(e);
            alertLabel1.Location = new System.Drawing.Point(Padding.Left, Padding.Top);
            // The same layout as OnSizeChanged is repeated here because a padding change alone
            // raises no size change.
            alertLabel1.Size = new System.Drawing.Size(Width - Padding.Left - Padding.Right, Height - Padding.Top - Padding.Bottom);
        }
    }
}
