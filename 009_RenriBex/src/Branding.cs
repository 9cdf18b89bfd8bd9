/*
 * A static palette and text-format holder shared by the controls: public colour fields parsed once
 * from HTML hex strings when the class is first used, four StringFormat objects created on demand
 * for laying out button text, and two global settings. The colour fields are public and not
 * readonly, so any code can reassign them and every later reader sees the new value. Each
 * StringFormat property builds its object on first access and returns that same instance after
 * that, so all callers share one object per layout.
 */
using System.Drawing;

namespace RenriBex
{
    public static class Branding
    {
        /// <summary>
        /// Every colour here is parsed by ColorTranslator.FromHtml during static initialization;
        /// the order of these fields does not matter.
        /// </summary>
        public static Color DarkPrimary = ColorTranslator.FromHtml("#0C2BD0");
        public static Color Primary = ColorTranslator.FromHtml("#304FFE");
        public static Color LightPrimary = ColorTranslator.FromHtml("#5675FF");
        public static Color DeepGrey = ColorTranslator.FromHtml("#202326");
        public static Color DarkGrey = ColorTranslator.FromHtml("#595959");
        public static Color OffGrey = ColorTranslator.FromHtml("#D1D3D4");
        public static Color LightGrey = ColorTranslator.FromHtml("#E7E6E6");
        public static Color OffWhite = ColorTranslator.FromHtml("#F3F3F3");
        public static Color SecondaryBlue = ColorTranslator.FromHtml("#0776BC");
        public static Color SecondaryAqua = ColorTranslator.FromHtml("#1DA59B");
        public static Color SecondaryLightBlue = ColorTranslator.FromHtml("#56C0E0");
        public static Color SecondaryGreen = ColorTranslator.FromHtml("#58B857");
        public static Color SecondaryYellow = ColorTranslator.FromHtml("#F2AE43");
        public static Color SecondaryRed = ColorTranslator.FromHtml("#DB524B");
        public static Color CorrectGreen = ColorTranslator.FromHtml("#56B564");
        public static Color IncorrectRed = ColorTranslator.FromHtml("#E35357");
        /// <summary>
        /// The alert colours come in background, border and foreground sets of three for each of
        /// the Default, Alert, Caution and Success styles.
        /// </summary>
        public static Color AlertDefaultBackground = ColorTranslator.FromHtml("#D9EDF7");
        public static Color AlertDefaultBorder = ColorTranslator.FromHtml("#BCDFF1");
        public static Color AlertDefaultForeground = ColorTranslator.FromHtml("#31708F");
        public static Color AlertAlertBackground = ColorTranslator.FromHtml("#F2DEDE");
        public static Color AlertAlertBorder = ColorTranslator.FromHtml("#EBCCCC");
        public static Color AlertAlertForeground = ColorTranslator.FromHtml("#A94442");
        public static Color AlertCautionBackground = ColorTranslator.FromHtml("#FCF8E3");
        public static Color AlertCautionBorder = ColorTranslator.FromHtml("#FAF2CC");
        public static Color AlertCautionForeground = ColorTranslator.FromHtml("#8A6D3B");
        public static Color AlertSuccessBackground = ColorTranslator.FromHtml("#DFF0D8");
        public static Color AlertSuccessBorder = ColorTranslator.FromHtml("#D0E9C6");
        public static Color AlertSuccessForeground = ColorTranslator.FromHtml("#3C763D");
        /// <summary>
        /// All four backing fields start as null; each getter below checks only its own field and
        /// fills it the first time it is read.
        /// </summary>
        private static StringFormat buttonStringFormat = null;
        private static StringFormat imageButtonStringFormat = null;
        private static StringFormat imageButtonStringRightFormat = null;
        private static StringFormat imageButtonStringBottomFormat = null;
        /// <summary>
        /// Centres text both ways and ends it with an ellipsis when it does not fit; with no
        /// LineLimit flag, a partly visible last line can still be drawn.
        /// </summary>
        public static StringFormat ButtonStringFormat
        {
            get
            {
                if (buttonStringFormat == null)
                {
                    buttonStringFormat = new StringFormat();
                    buttonStringFormat.Alignment = StringAlignment.Center;
                    buttonStringFormat.LineAlignment = StringAlignment.Center;
                    buttonStringFormat.Trimming = StringTrimming.EllipsisCharacter;
                }
                return buttonStringFormat;
            }
        }
        /// <summary>
        /// Near alignment puts the text at the leading edge, with vertical centring; LineLimit
        /// means only whole lines are laid out before the ellipsis trimming applies.
        /// </summary>
        public static StringFormat ImageButtonStringFormat
        {
            get
            {
                if (imageButtonStringFormat == null)
                {
                    imageButtonStringFormat = new StringFormat();
                    imageButtonStringFormat.Alignment = StringAlignment.Near;
                    imageButtonStringFormat.LineAlignment = StringAlignment.Center;
                    imageButtonStringFormat.Trimming = StringTrimming.EllipsisCharacter;
                    imageButtonStringFormat.FormatFlags = StringFormatFlags.LineLimit;
                }
                return imageButtonStringFormat;
            }
        }

        /// <summary>
        /// The same as ImageButtonStringFormat except that Far alignment places the text against
        /// the trailing edge.
        /// </summary>
        public static StringFormat ImageButtonStringRightFormat
        {
            get
            {
                if (imageButtonStringRightFormat == null)
                {
                    imageButtonStringRightFormat = new StringFormat();
                    imageButtonStringRightFormat.Alignment = StringAlignment.Far;
                    imageButtonStringRightFormat.LineAlignment = StringAlignment.Center;
                    imageButtonStringRightFormat.Trimming = StringTrimming.EllipsisCharacter;
                    imageButtonStringRightFormat.FormatFlags = StringFormatFlags.LineLimit;
                }
                return imageButtonStringRightFormat;
            }
        }

        /// <summary>
        /// Centres the text horizontally and places it against the bottom edge, keeping whole lines
        /// only.
        /// </summary>
        public static StringFormat ImageButtonStringBottomFormat
        {
            get
            {
                if (imageButtonStringBottomFormat == null)
                {
                    imageButtonStringBottomFormat = new StringFormat();
                    imageButtonStringBottomFormat.Alignment = StringAlignment.Center;
                    imageButtonStringBottomFormat.LineAlignment = StringAlignment.Far;
                    imageButtonStringBottomFormat.Trimming = StringTrimming.EllipsisCharacter;
                    imageButtonStringBottomFormat.FormatFlags = StringFormatFlags.LineLimit;
                }
                return imageButtonStringBottomFormat;
            }
        }
        /// <summary>
        /// Mutable global settings: UseNewUI is public and starts as true, while hoverMagnify is
        /// visible only inside this assembly and starts at 1.0.
        /// </summary>
        public static bool UseNewUI = true;
        internal static double hoverMagnify = 1.0;
    }

}
