/*
 * Draws a Label in one of four alert colour schemes, with a rounded border and an optional
 * left-hand icon. Setting AlertStyle runs ApplyStyle, which sets the back and fore colours and
 * invalidates the label. OnPaint then draws the border in BorderColor, which is read at paint
 * time. Setting Icon swaps the label's Image for the icon at half scale.
 */
using System.Drawing;
using System.Windows.Forms;

namespace RenriBex
{
    /// <summary>
    /// Label coloured by its alert style from the Branding triples, with a rounded border and an
    /// optional icon at the left. A CustomBorderColor other than Color.Empty replaces the style's
    /// border colour.
    /// </summary>
    public class AlertLabel : Label
    {
        /// <summary>
        /// Starting at Default means the constructor's ApplyStyle gives the default colours.
        /// </summary>
        private LorvoniaAlertStyle alertStyle = LorvoniaAlertStyle.Default;
        private Color customBorderColor = Color.Empty;
        private LorvoniaIcon.LorvoniaIconEnum icon = LorvoniaIcon.LorvoniaIconEnum.none;

        public AlertLabel()
        {
            ImageAlign = ContentAlignment.MiddleLeft;
            ApplyStyle();
        }

        public LorvoniaAlertStyle AlertStyle
        {
            get { return alertStyle; }
            set { alertStyle = value; ApplyStyle(); }
        }

        public Color CustomBorderColor
        {
            get { return customBorderColor; }
            // Only a repaint is needed, because OnPaint reads BorderColor on every paint.
            set { customBorderColor = value; Invalidate(); }
        }

        public LorvoniaIcon.LorvoniaIconEnum Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                // getIcon returns null for none, which clears the image; a scale of 0.5 gives a 24
                // by 24 pixel icon.
                Image = LorvoniaIcon.getIcon(icon, 0.5f);
            }
        }

        private Color BorderColor
        {
            get
            {
                // Color.Empty means no custom colour is set, so the style's border colour is used.
                if (!customBorderColor.IsEmpty)
                {
                    return customBorderColor;
                }
                switch (alertStyle)
                {
                    case LorvoniaAlertStyle.Alert: return Branding.AlertAlertBorder;
                    case LorvoniaAlertStyle.Caution: return Branding.AlertCautionBorder;
                    case LorvoniaAlertStyle.Success: return Branding.AlertSuccessBorder;
                    // Default and any value not listed above fall back to the default triple.
                    default: return Branding.AlertDefaultBorder;
                }
            }
        }

        private void ApplyStyle()
        {
            switch (alertStyle)
            {
                case LorvoniaAlertStyle.Alert:
                    BackColor = Branding.AlertAlertBackground;
                    ForeColor = Branding.AlertAlertForeground;
                    break;
                case LorvoniaAlertStyle.Caution:
                    BackColor = Branding.AlertCautionBackground;
                    ForeColor = Branding.AlertCautionForeground;
                    break;
                case LorvoniaAlertStyle.Success:
                    BackColor = Branding.AlertSuccessBackground;
                    ForeColor = Branding.AlertSuccessForeground;
                    break;
                default:
                    BackColor = Branding.AlertDefaultBackground;
                    ForeColor = Branding.AlertDefaultForeground;
                    break;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The border is drawn after the base paint, so it lies over the background, text and
            // image, with a corner radius of 8.
            base.OnPaint(e);
            using (Pen pen = new Pen(BorderColor))
            {
                DrawingCommon.DrawRoundedRectangle(e.Graphics, new Rectangle(1, 1, Width - 1, Height - 1), 8, pen);
            }
        }
    }
}
