/*
 * Builds and maintains a PowerPoint slide that tells an audience how to join a polling session,
 * using up to three side-by-side panels: a join-code panel, a QR-code panel and a clicker-channel
 * panel. Creation deletes every shape on the slide and draws the title, the three grouped panels
 * and three vertical separators. It then wraps the slide through LoadSlide and lays it out, and
 * each part is found again later by its fixed shape name. UpdateDisplayGroups spreads the visible
 * panels evenly across the slide, shows only the separators that fall between them, and records
 * which panels are visible as JSON in a slide tag that LoadSlide reads back. Moving past the slide
 * in a show refreshes the domain, join code, QR image and channel list.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PelriZa.Account;
using BelriDex.Dialogs;
using NLog;
using RenriBex;
using TalsaLix.Utilities;
using TalsaLix.Slides;
using RemotePollLib;
using Newtonsoft.Json;
using BelviTroAddin.Utilities.Analytics;

namespace TalsaLix
{
    class JoinSlide : TWASlide
    {
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shape names act as lookup keys for FindShape; slides already saved carry these exact
        /// strings, so changing one leaves the parts of existing slides unfound.
        /// </summary>
        internal const string TITLE_SHAPE = "TPJoinTitle";
        internal const string POLL_DOMAIN_SHAPE = "TPPollDomain";
        internal const string JOIN_CODE_SHAPE = "TPJoinCode";
        internal const string QRCODE_SHAPE = "TPQRCode";
        internal const string CHANNEL_SHAPE = "TPChannelNo";
        internal const string CHANNEL_IMAGE_SHAPE = "TPChannelImage";

        /// <summary>
        /// Names of the three grouped panels; their Visible state is what the Show properties and
        /// UpdateDisplayGroups read.
        /// </summary>
        internal const string JOIN_GROUP_SHAPE = "TWJoinCodeGroup";
        internal const string QRCODE_GROUP_SHAPE = "TWQRCodeGroup";
        internal const string CHANNEL_GROUP_SHAPE = "TWChannelGroup";

        /// <summary>
        /// All three separators start at the same vertical position, half the slide width;
        /// UpdateDisplayGroups moves and shows them depending on how many panels are visible.
        /// </summary>
        internal const string SEPERATOR_1_SHAPE = "TPJoinInfoSeparator1";
        internal const string SEPERATOR_2_SHAPE = "TPJoinInfoSeparator2";
        internal const string SEPERATOR_3_SHAPE = "TPJoinInfoSeparator3";

        /// <summary>
        /// Slide tag holding the JSON form of the options object.
        /// </summary>
        internal const string JOIN_SLIDE_OPTIONS_TAG = "TWJOIN_INFO_OPTIONS";

        private JoinSlideOptions options = new JoinSlideOptions();

        /// <summary>
        /// Visibility flags per panel, stored as 1 for shown and 0 for hidden, which round-trip
        /// through JSON in the slide tag.
        /// </summary>
        private class JoinSlideOptions
        {
            public int joinCode = 1;
            /// <summary>
            /// The channel panel defaults to shown only when remote polling is supported, matching
            /// the hidden group InsertChannelGroup creates otherwise.
            /// </summary>
            public int clickerChannel = RemotePollServer.IsSupported ? 1 : 0;
            public int qrCode = 1;
        }

        public JoinSlide()
        {
        }

        public override string SlideTypeText
        {
            get
            {
                return "Join Slide";
            }
        }

        public override string SlideTypeIcon { get { return "\xf5a2"; } }

        /// <summary>
        /// Inserts a new slide right after the current one and builds it, returning null when no
        /// presentation is active. Only this path reports the insertion to analytics, so a legacy
        /// slide rebuilt during LoadSlide is not counted.
        /// </summary>
        public static JoinSlide CreateSlide()
        {
            var presentation = ControlModule.powerPointApp.ActivePresentation;

            if (presentation != null)
            {
                // The text layout is only a starting point; InternalCreateSlide removes every
                // shape it brings.
                var pSlide = GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);
                JoinSlide joinSlide = InternalCreateSlide(pSlide);
                joinSlide?.PostCreateSlide();
                return joinSlide;
            }
            return null;
        }

        /// <summary>
        /// Turns any slide into a join slide from scratch, which is why LoadSlide also uses it to
        /// rebuild legacy join slides; any shape already on the slide is lost.
        /// </summary>
        internal static JoinSlide InternalCreateSlide(Slide slide)
        {
            // Shapes is a 1-based COM collection; deleting the first item until the count reaches
            // zero empties it however many shapes exist.
            while (slide.Shapes.Count > 0)
                slide.Shapes[1].Delete();

            // Positions are fractions of the master size, so on a 960 by 540 slide the title is
            // 768 points wide, starts 96 points in and sits 27 points down.
            float topPoint = slide.Master.Height * 0.05f;
            float height = slide.Master.Height * 0.1f;
            float width = slide.Master.Width * 0.8f;
            float left = slide.Master.Width * 0.1f;

            Shape titleShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            titleShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            titleShape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            titleShape.Name = TITLE_SHAPE;
            // Title text is twice the label's default font size.
            titleShape.TextFrame.TextRange.Font.Size = titleShape.TextFrame.TextRange.Font.Size * 2;
            titleShape.TextFrame.TextRange.Text = "To join the session";
            titleShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            titleShape.Width = width;

            // The type tag and the groups must exist before the LoadSlide call below. The tag lets
            // it parse the slide type, and the join group makes its legacy check fail, which stops
            // LoadSlide from calling back into this method.
            slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.JoinSlide.SaveValue());

            InsertJoinCodeGroup(slide);
            InsertQRCodeGroup(slide);
            InsertChannelGroup(slide);

            var jslide = LoadSlide(slide);

            // All three separators start stacked at the horizontal midpoint, running from a
            // quarter to 85 percent of the height; UpdateDisplayGroups then decides which ones
            // show and where.
            topPoint = slide.Master.Height * 0.25f;
            height = slide.Master.Height * 0.85f;
            left = slide.Master.Width * 0.5f;
            var seperator = slide.Shapes.AddLine(left, topPoint, left, height);
            seperator.Line.ForeColor.SchemeColor = PpColorSchemeIndex.ppForeground;
            seperator.Line.Transparency = 0.75f;
            seperator.Name = SEPERATOR_1_SHAPE;
            seperator = slide.Shapes.AddLine(left, topPoint, left, height);
            seperator.Line.ForeColor.SchemeColor = PpColorSchemeIndex.ppForeground;
            seperator.Line.Transparency = 0.75f;
            seperator.Name = SEPERATOR_2_SHAPE;
            seperator = slide.Shapes.AddLine(left, topPoint, left, height);
            seperator.Line.ForeColor.SchemeColor = PpColorSchemeIndex.ppForeground;
            seperator.Line.Transparency = 0.75f;
            seperator.Name = SEPERATOR_3_SHAPE;

            // The QR picture is filled only after LoadSlide, since UpdateQRCode finds its
            // rectangle through the wrapped slide.
            jslide.UpdateQRCode();
            // Layout runs last so that panel positions, separator visibility and the saved options
            // all reflect the groups just built.
            jslide.UpdateDisplayGroups();

            jslide.Goto();
            return jslide;
        }

        /// <summary>
        /// Writes the base slide data, then stores the current options as JSON under the options
        /// tag, where LoadSlide deserializes them.
        /// </summary>
        public override void Save()
        {
            base.Save();

            _slide.Tags.Add(JOIN_SLIDE_OPTIONS_TAG, JsonConvert.SerializeObject(options));
        }

        /// <summary>
        /// Recreates one separator line with the same geometry and style InternalCreateSlide uses;
        /// UpdateDisplayGroups then positions it.
        /// </summary>
        public Shape InsertSeparator(string name)
        {
            var top = PPSlide.Master.Height * 0.25f;
            var height = PPSlide.Master.Height * 0.85f;
            var left = PPSlide.Master.Width * 0.5f;
            var seperator = PPSlide.Shapes.AddLine(left, top, left, height);
            seperator.Line.ForeColor.SchemeColor = PpColorSchemeIndex.ppForeground;
            seperator.Line.Transparency = 0.75f;
            seperator.Name = name;
            return seperator;
        }

        /// <summary>
        /// Lays out the visible panels and persists which ones are visible. Among the visible ones,
        /// panels are ordered join code, QR code, channels from left to right, and each is centred
        /// in an equal-width column of the slide.
        /// </summary>
        public void UpdateDisplayGroups()
        {
            var joinCodeGroup = FindShape(JOIN_GROUP_SHAPE);
            var channelGroup = FindShape(CHANNEL_GROUP_SHAPE);
            var qrGroup = FindShape(QRCODE_GROUP_SHAPE);

            var sep1 = FindShape(SEPERATOR_1_SHAPE);
            var sep2 = FindShape(SEPERATOR_2_SHAPE);
            var sep3 = FindShape(SEPERATOR_3_SHAPE);

            // A missing separator is recreated so the layout branches below can set its visibility
            // without null checks.
            if (sep1 == null)
            {
                sep1 = InsertSeparator(SEPERATOR_1_SHAPE);
            }

            if (sep2 == null)
            {
                sep2 = InsertSeparator(SEPERATOR_2_SHAPE);
            }

            if (sep3 == null)
            {
                sep3 = InsertSeparator(SEPERATOR_3_SHAPE);
            }

            var visibleShapes = new List<Shape>();

            // Each flag is reset before its check, so a missing or hidden group is saved as 0.
            options.joinCode = 0;
            if (joinCodeGroup != null && joinCodeGroup.Visible == MsoTriState.msoTrue)
            {
                visibleShapes.Add(joinCodeGroup);
                options.joinCode = 1;
            }

            options.qrCode = 0;
            if (qrGroup != null && qrGroup.Visible == MsoTriState.msoTrue)
            {
                visibleShapes.Add(qrGroup);
                options.qrCode = 1;
            }

            options.clickerChannel = 0;
            if (channelGroup != null && channelGroup.Visible == MsoTriState.msoTrue)
            {
                visibleShapes.Add(channelGroup);
                options.clickerChannel = 1;
            }

            // A single panel is centred on the whole slide, e.g. a 288 point wide group on a 960
            // point slide gets Left 336, and no separator shows.
            if (visibleShapes.Count == 1)
            {
                visibleShapes[0].Left = (_slide.Master.Width - visibleShapes[0].Width) / 2;

                sep1.Visible = MsoTriState.msoFalse;
                sep2.Visible = MsoTriState.msoFalse;
                sep3.Visible = MsoTriState.msoFalse;
            }
            else if (visibleShapes.Count == 2)
            {
                // Two panels each take half the slide. On a 960 point slide with 288 point groups,
                // the first sits at (480 - 288) / 2 = 96 and the second at 96 + 480 = 576, and
                // only the middle separator shows, at the halfway mark.
                var center = _slide.Master.Width / 2;
                visibleShapes[0].Left = (center - visibleShapes[0].Width) / 2;
                visibleShapes[1].Left = (center - visibleShapes[1].Width) / 2 + center;

                sep1.Visible = MsoTriState.msoFalse;
                sep2.Visible = MsoTriState.msoTrue;
                sep2.Left = center + sep1.Width / 2;
                sep3.Visible = MsoTriState.msoFalse;
            }
            else if (visibleShapes.Count == 3)
            {
                // Three panels take a third each: with 960 and 288 points the Lefts are 16, 336
                // and 656. The first and third separators mark the two column boundaries while the
                // middle one hides.
                var center = _slide.Master.Width / 3;
                visibleShapes[0].Left = (center - visibleShapes[0].Width) / 2;
                visibleShapes[1].Left = (center - visibleShapes[1].Width) / 2 + center;
                visibleShapes[2].Left = (center - visibleShapes[2].Width) / 2 + center * 2;
                sep1.Visible = MsoTriState.msoTrue;
                sep1.Left = center + sep1.Width / 2;
                sep2.Visible = MsoTriState.msoFalse;
                sep3.Visible = MsoTriState.msoTrue;
                sep3.Left = center * 2 + sep3.Width / 2;
            }

            // When no panel is visible none of the branches runs, so shapes and separators keep
            // their earlier positions and visibility. The options are still saved, and every
            // layout change is saved at once so the tag matches what the slide shows.
            logger.Info("Saving Join Slide\n" + JsonConvert.SerializeObject(options));
            Save();
        }

        /// <summary>
        /// Builds the join-code panel in the left column: a "Go to" caption, the bold polling
        /// domain, the join page picture, an "Enter code" caption and a bold placeholder code at
        /// 1.5 times the default size. The domain and code labels are named so HandleNextSlide can
        /// refresh their text later; the other parts keep PowerPoint's generated names, which serve
        /// only to build the range.
        /// </summary>
        public static Shape InsertJoinCodeGroup(Slide slide)
        {
            var shapeNames = new List<string>();

            var topPoint = slide.Master.Height * 0.2f;
            var height = slide.Master.Width * 0.3f;
            var width = slide.Master.Width * 0.3f;
            var left = slide.Master.Width * 0.05f;
            Shape go2Shape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            go2Shape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            go2Shape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            go2Shape.TextFrame.TextRange.Text = "Go to";
            go2Shape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            go2Shape.Width = width;
            shapeNames.Add(go2Shape.Name);

            topPoint = slide.Master.Height * 0.25f;
            Shape domainShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            domainShape.Name = POLL_DOMAIN_SHAPE;
            domainShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            domainShape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            domainShape.TextFrame.TextRange.Font.Bold = MsoTriState.msoTrue;
            // The domain is filled in at creation time and refreshed again in HandleNextSlide.
            domainShape.TextFrame.TextRange.Text = TorveFen.PollingDomain;
            domainShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            domainShape.Width = width;
            shapeNames.Add(domainShape.Name);

            topPoint = slide.Master.Height * 0.8f;
            Shape enterCodeShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            enterCodeShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            enterCodeShape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            enterCodeShape.TextFrame.TextRange.Text = "Enter code";
            enterCodeShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            enterCodeShape.Width = width;
            shapeNames.Add(enterCodeShape.Name);

            var joinImageShape = InsertJoinPageShape(slide);
            shapeNames.Add(joinImageShape.Name);


            topPoint = slide.Master.Height * 0.85f;
            Shape codeShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            codeShape.Name = JOIN_CODE_SHAPE;
            codeShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            codeShape.TextFrame.TextRange.Font.Bold = MsoTriState.msoTrue;
            codeShape.TextFrame.TextRange.Font.Size = codeShape.TextFrame.TextRange.Font.Size * 1.5f;
            codeShape.TextFrame.TextRange.Text = "join code";
            codeShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            codeShape.Width = width;
            shapeNames.Add(codeShape.Name);

            // Grouping goes through a range built from the collected member names; the resulting
            // group is the shape by which the panel is found, shown and moved.
            var joinCodeGroup = slide.Shapes.Range(shapeNames.ToArray()).Group();
            joinCodeGroup.Name = JOIN_GROUP_SHAPE;

            return joinCodeGroup;

        }

        /// <summary>
        /// Builds the QR panel from a caption and a square rectangle, which UpdateQRCode later
        /// fills with the QR image.
        /// </summary>
        public static Shape InsertQRCodeGroup(Slide slide)
        {
            var topPoint = slide.Master.Height * 0.2f;
            var height = slide.Master.Width * 0.3f;
            var width = slide.Master.Width * 0.3f;
            var left = slide.Master.Width * 0.6f;
            var shapeNames = new List<string>();

            Shape qrInfoShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            qrInfoShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            qrInfoShape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            qrInfoShape.TextFrame.TextRange.Text = "Scan the QR code \nwith your device";
            qrInfoShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            qrInfoShape.Width = width;
            shapeNames.Add(qrInfoShape.Name);

            var qrShape = InsertQRCodeShape(slide);
            shapeNames.Add(qrShape.Name);

            var qrcodeGroup = slide.Shapes.Range(shapeNames.ToArray()).Group();
            qrcodeGroup.Name = QRCODE_GROUP_SHAPE;

            return qrcodeGroup;
        }

        /// <summary>
        /// Builds the channel panel: a caption, the recoloured channel icon, a "Channel" caption
        /// and a placeholder channel list at 1.5 times the default size, which HandleNextSlide
        /// replaces with the real channels.
        /// </summary>
        public static Shape InsertChannelGroup(Slide slide)
        {
            var topPoint = slide.Master.Height * 0.2f;
            var height = slide.Master.Width * 0.3f;
            var width = slide.Master.Width * 0.3f;
            var left = slide.Master.Width * 0.6f;
            var shapeNames = new List<string>();

            Shape clickerInfoShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            clickerInfoShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            clickerInfoShape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            clickerInfoShape.TextFrame.TextRange.Text = "Set you clicker to one of the\nchannels below";
            clickerInfoShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            clickerInfoShape.Width = width;
            shapeNames.Add(clickerInfoShape.Name);

            var channelImageShape = InsertChannelShape(slide);
            shapeNames.Add(channelImageShape.Name);

            topPoint = slide.Master.Height * 0.65f;
            Shape channelInfoShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            channelInfoShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            channelInfoShape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            channelInfoShape.TextFrame.TextRange.Text = "Channel";
            channelInfoShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            channelInfoShape.Width = width;
            shapeNames.Add(channelInfoShape.Name);

            topPoint = slide.Master.Height * 0.7f;
            Shape channelShape = slide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, left, topPoint, width, height);
            channelShape.TextFrame.AutoSize = PpAutoSize.ppAutoSizeNone;
            channelShape.TextFrame.VerticalAnchor = MsoVerticalAnchor.msoAnchorTop;
            channelShape.TextFrame.TextRange.Font.Size = channelShape.TextFrame.TextRange.Font.Size * 1.5f;
            channelShape.TextFrame.TextRange.Text = "##, ##, ##, ##, ##";
            channelShape.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            channelShape.Width = width;
            channelShape.Name = CHANNEL_SHAPE;
            shapeNames.Add(channelShape.Name);

            var channelGroup = slide.Shapes.Range(shapeNames.ToArray()).Group();
            channelGroup.Name = CHANNEL_GROUP_SHAPE;

            // When remote polling is unsupported the panel still exists but starts hidden, so
            // UpdateDisplayGroups leaves it out of the layout.
            if (!RemotePollServer.IsSupported)
            {
                channelGroup.Visible = MsoTriState.msoFalse;
            }

            return channelGroup;
        }


        /// <summary>
        /// Square rectangle, 40 percent of the master height on a side, centred in the right half:
        /// on 960 by 540 it is 216 points square at Left 480 + (480 - 216) / 2 = 612. It is sent to
        /// the back so the captions grouped with it stay on top.
        /// </summary>
        static Shape InsertQRCodeShape(Slide slide)
        {
            var topPoint = slide.Master.Height * 0.35f;
            var height = slide.Master.Height * 0.4f;
            var width = height;
            var left = slide.Master.Width / 2 + (slide.Master.Width / 2 - height) * 0.5f;
            Shape qrShape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, left, topPoint, width, height);
            qrShape.Line.Visible = MsoTriState.msoFalse;
            qrShape.Name = QRCODE_SHAPE;
            qrShape.ZOrder(MsoZOrderCmd.msoSendToBack);
            return qrShape;
        }

        /// <summary>
        /// Rectangle filled with the bundled join page image, 40 percent of slide height tall with
        /// its width scaled to keep that image's aspect ratio, and centred within the leftmost 40
        /// percent of the slide. The picture goes through a temporary PNG because UserPicture takes
        /// a file path, and the file is deleted after the call.
        /// </summary>
        static Shape InsertJoinPageShape(Slide slide)
        {
            float topPoint = slide.Master.Height * 0.35f;
            float height = slide.Master.Height * 0.4f;
            var width = height * Properties.Resources.JoinPage.Width / Properties.Resources.JoinPage.Height;
            var left = (slide.Master.Width * 0.4f - width) * 0.5f;
            Shape joinImageShape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, left, topPoint, width, height);
            joinImageShape.Line.Visible = MsoTriState.msoFalse;
            joinImageShape.ZOrder(MsoZOrderCmd.msoSendToBack);
            var tempFile = Common.GetTempFileName("png");
            Properties.Resources.JoinPage.Save(tempFile, ImageFormat.Png);
            joinImageShape.Fill.UserPicture(tempFile);
            File.Delete(tempFile);
            return joinImageShape;
        }

        /// <summary>
        /// Channel icon rectangle, 30 percent of slide height tall, with its width taken from the
        /// join page image's proportions and centred in the right half. The icon is recoloured to
        /// the slide's foreground scheme colour, and the shape is named so HandleColorSchemeChanged
        /// can repaint it.
        /// </summary>
        static Shape InsertChannelShape(Slide slide)
        {
            float topPoint = slide.Master.Height * 0.35f;
            float height = slide.Master.Height * 0.3f;
            var width = height * Properties.Resources.JoinPage.Width / Properties.Resources.JoinPage.Height;
            var left = slide.Master.Width / 2 + (slide.Master.Width / 2 - width) * 0.5f;
            Shape channelShape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, left, topPoint, width, height);
            channelShape.Line.Visible = MsoTriState.msoFalse;
            channelShape.ZOrder(MsoZOrderCmd.msoSendToBack);

            var tempFile = Common.GetTempFileName("png");
            var fgColor = System.Drawing.Color.FromArgb(PPConvenience.FixColor(slide.ColorScheme[PpColorSchemeIndex.ppForeground].RGB));
            RenriBex.DrawingCommon.RecolorImage(Properties.Resources.ChannelIcon, fgColor).Save(tempFile, ImageFormat.Png);
            channelShape.Fill.UserPicture(tempFile);
            channelShape.Name = CHANNEL_IMAGE_SHAPE;
            File.Delete(tempFile);
            return channelShape;
        }

        /// <summary>
        /// Runs when the show moves past this slide and rewrites the live values: the polling
        /// domain, the join code (or "unknown" when no session is connected), the QR image and the
        /// channel list joined with commas. Each part is updated only if its shape exists, and the
        /// QR image is refreshed only together with the join code.
        /// </summary>
        internal override Boolean HandleNextSlide()
        {
            //End of showing this slide.  Update any changed information
            if (FindShape(POLL_DOMAIN_SHAPE) != null)
                FindShape(POLL_DOMAIN_SHAPE).TextFrame.TextRange.Text = TorveFen.PollingDomain;
            if (FindShape(JOIN_CODE_SHAPE) != null)
            {
                FindShape(JOIN_CODE_SHAPE).TextFrame.TextRange.Text = DojoPolling.PollingServer.Instance.ConnectedToSession ? DojoPolling.PollingServer.Instance.JoinCode : "unknown";
                UpdateQRCode();
            }
            if (FindShape(CHANNEL_SHAPE) != null)
                FindShape(CHANNEL_SHAPE).TextFrame.TextRange.Text = RemotePollServer.GetChannelDisplay(", ");
            return false;
        }
        /// <summary>
        /// Reports the inserted slide type to analytics; CreateSlide is its only caller here.
        /// </summary>
        protected void PostCreateSlide()
        {
            AnalyticsModule.SlideInserted(SlideType);
        }
        /// <summary>
        /// Wraps an existing slide and reads its type tag. Options are restored from JSON when the
        /// tag is present and deserializes to a non-null object; otherwise the defaults stay.
        /// Returns null for a null slide.
        /// </summary>
        public static JoinSlide LoadSlide(Slide slide)
        {
            if (slide != null)
            {
                JoinSlide jslide = new JoinSlide();
                // If the type tag is missing or does not parse, TryParse leaves the enum's default
                // value.
                Enum.TryParse<TPSlideType>(slide.Tags[SLIDE_TYPE_TAG], out jslide._slideType);
                jslide._slide = slide;
                var optString = slide.Tags[JOIN_SLIDE_OPTIONS_TAG];
                if (optString != null)
                {
                    var options = JsonConvert.DeserializeObject<JoinSlideOptions>(optString);
                    if (options != null)
                        jslide.options = options;
                }

                //Its possible that we are loading a legacy join slide that doesn't have all of the
                //shapes that we need for the new group layout.  Recreate that slide with the new group
                //layout.
                if (jslide.FindShape(JOIN_GROUP_SHAPE) == null && jslide.FindShape(JOIN_CODE_SHAPE) != null)
                {
                    // Rebuilding deletes every shape on the slide and returns a fresh wrapper,
                    // whose options are then recomputed from the new groups.
                    jslide = InternalCreateSlide(slide);
                }

                return jslide;
            }
            return null;
        }

        /// <summary>
        /// Selection changes need no handling on this slide.
        /// </summary>
        public override void HandleWindowSelectionChange(Selection sel)
        {
            return;
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
        }

        /// <summary>
        /// After the base handling, repaints the channel icon in the new foreground colour through
        /// a temporary PNG, as InsertChannelShape does.
        /// </summary>
        internal override void HandleColorSchemeChanged()
        {
            base.HandleColorSchemeChanged();
            var channelImageShape = FindShape(CHANNEL_IMAGE_SHAPE);
            //If no image shape is found then we didn't create this slide as a group.
            if (channelImageShape != null)
            {
                var bgColor = System.Drawing.Color.FromArgb(PPConvenience.FixColor(_slide.ColorScheme[PpColorSchemeIndex.ppForeground].RGB));
                var tempFile = Common.GetTempFileName("png");
                RenriBex.DrawingCommon.RecolorImage(Properties.Resources.ChannelIcon, bgColor).Save(tempFile, ImageFormat.Png);

                channelImageShape.Fill.UserPicture(tempFile);
                File.Delete(tempFile);
            }
        }

        /// <summary>
        /// Fills the QR rectangle with a freshly generated QR image through a temporary PNG that is
        /// deleted after the call. Requires the QR shape to exist on the slide.
        /// </summary>
        void UpdateQRCode()
        {
            var qrshape = FindShape(QRCODE_SHAPE);
            var bitmap = JoinWindow.GenerateQRCode();
            var fileName = Common.GetTempFileName("png");
            bitmap.Save(fileName, ImageFormat.Png);
            qrshape.Fill.UserPicture(fileName);
            File.Delete(fileName);
        }

        /// <summary>
        /// The getter reports false when the join group is missing or hidden. The setter builds the
        /// group first if it is missing, sets its visibility, and reruns UpdateDisplayGroups, which
        /// lays out the panels again and saves the options.
        /// </summary>
        public bool ShowJoinCode
        {
            get
            {
                var joinCodeGroup = FindShape(JOIN_GROUP_SHAPE);
                return joinCodeGroup?.Visible == MsoTriState.msoTrue;
            }
            set
            {
                var joinCodeGroup = FindShape(JOIN_GROUP_SHAPE);
                if (joinCodeGroup == null)
                {
                    joinCodeGroup = InsertJoinCodeGroup(this.PPSlide);
                }
                joinCodeGroup.Visible = value ? MsoTriState.msoTrue : MsoTriState.msoFalse;
                UpdateDisplayGroups();
            }
        }

        /// <summary>
        /// Same pattern for the QR panel; a group built here has an unfilled rectangle, since only
        /// UpdateQRCode sets its picture.
        /// </summary>
        public bool ShowQRCode
        {
            get
            {
                var qrGroup = FindShape(QRCODE_GROUP_SHAPE);
                return qrGroup?.Visible == MsoTriState.msoTrue;
            }
            set
            {
                var qrGroup = FindShape(QRCODE_GROUP_SHAPE);
                if (qrGroup == null)
                {
                    qrGroup = InsertQRCodeGroup(this.PPSlide);
                }
                qrGroup.Visible = value ? MsoTriState.msoTrue : MsoTriState.msoFalse;
                UpdateDisplayGroups();
            }
        }

        /// <summary>
        /// Same pattern for the channel panel. A group built here starts hidden when remote polling
        /// is unsupported, but the setter then applies the requested visibility anyway.
        /// </summary>
        public bool ShowChannels
        {
            get
            {
                var channelGroup = FindShape(CHANNEL_GROUP_SHAPE);
                return channelGroup?.Visible == MsoTriState.msoTrue;
            }
            set
            {
                var channelGroup = FindShape(CHANNEL_GROUP_SHAPE);
                if (channelGroup == null)
                {
                    channelGroup = InsertChannelGroup(this.PPSlide);
                }
                channelGroup.Visible = value ? MsoTriState.msoTrue : MsoTriState.msoFalse;
                UpdateDisplayGroups();
            }
        }
    }
}
