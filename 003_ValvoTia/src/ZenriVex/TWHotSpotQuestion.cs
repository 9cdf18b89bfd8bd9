/*
 * Models a hot-spot question whose answer is a point clicked on an image. Clients send percentage
 * coordinates; AddResponse parses them and scales them to the 0–1 range, and AddPointResponse
 * keeps one PointResponse per user under responseLock. GenerateResults sorts those points into
 * correct, incorrect or unjudged lists against the model's area groups. On the final pass it also
 * scores each response and pushes the scores to the session. ResponseWareQuestion exports the
 * question with its correct rectangles, and the static ValidateImage prepares an uploaded picture
 * by undoing EXIF rotation, shrinking it to fit 1280×720 and saving it as JPEG.
 */
using DojoPolling.Models.Questions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using RenriBex;
using ValvoTia.Session;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Utilities;

namespace ValvoTia.ZenriVex
{
    public class TWHotSpotQuestion : TWBaseQuestion
    {
        #region Members

        /// <summary>
        /// Backing model; the area, image and display properties read and write its fields
        /// directly.
        /// </summary>
        internal TWHotSpotQuestionModel data;

        public static string ANSWER_FONT = "Tahoma";
        public static string ANSWER_FONT_SIZE = "22";
        public static int MAX_HOTSPOT_IMAGE_SIZE = 1048576;
        /// <summary>
        /// Bounds that CompressImage fits an image into while keeping its aspect ratio.
        /// </summary>
        public static int MAX_HOTSPOT_WIDTH = 1280;
        public static int MAX_HOTSPOT_HEIGHT = 720;

        #endregion

        #region Constructors

        public TWHotSpotQuestion(TWHotSpotQuestionModel questionData) 
        {
            data = questionData;
        }

        #endregion

        #region Methods and Properties

        /// <summary>
        ///   Set's the correct answer area.  During image prep, the area isregenerated, so this replaces the existing correct area
        /// </summary>
        public void SetCorrectAnswerArea(TWHotSpotQuestionModel.HotSpotGroup area)
        {
            // A fresh GroupBlock drops all earlier groups, so afterwards exactly one group exists
            // and GetCorrectAnswerArea returns it.
            data.areas = new TWHotSpotQuestionModel.GroupBlock();
            data.areas.group.Add(area);
        }

        public TWHotSpotQuestionModel.HotSpotGroup GetCorrectAnswerArea()
        {
            // Returns null when there is no model, no area block or no group; only the first group
            // is returned even if the model holds several.
            if (data != null && data.areas != null && data.areas.group.Count > 0)
                return data.areas.group[0];
            else
                return null;
        }

        public override TWQuestionModel baseModel { get { return data; } }
        /// <summary>
        /// The TWQuestionType
        /// </summary>
        public override TWQuestionType QuestionType
        {
            get
            {
                return TWQuestionType.HotSpot;
            }
        }

        public override string QuestionTypeLabel
        {
            get
            {
                return "HotSpot";
            }
        }

        /// <summary>
        /// The TWQuestionType converrted to 
        /// </summary>
        public override string AnalyticType
        {
            get { return "HotSpot"; }
        }

        public override bool CanScore
        {
            get 
            {
                // Scoring needs named responses and at least one correct area group.
                return (!Anonymous && HasCorrect);
            }
        }

        public override bool HasCorrect
        {
            get { return (data.areas.group.Count > 0); }
        }

        public override string shortResponseString(Session.Response response)
        {
            return "Has Response";
        }

        public bool ShowCorrectAnswerAreas
        {
            get
            {
                // Stored as text in the model; anything that is not a parseable boolean reads as
                // false, and writes store "True" or "False".
                return data.showCorrectAnswerAreas.ToBoolean();
            }
            set
            {
                data.showCorrectAnswerAreas = value.ToLorvoniaBoolean();
            }
        }

        public override BaseQuestion ResponseWareQuestion
        {
            get
            {
                HotSpotQuestion question = new HotSpotQuestion();
                question.contentQuestionId = baseModel.guid;
                question.text = Text;
                question.firstResponseOnly = FirstResponseOnly;
                question.anonymous = Anonymous;
                // A question that cannot score exports zero points and is marked unscored, so
                // anonymous questions and questions without areas award nothing.
                question.points = (CanScore) ? Points : 0;
                question.incorrectPoints = CanScore ? IncorrectPoints : 0; 
                question.scoredQuestion = CanScore;
                question.html = GenerateQuestionHTML(false);
                question.imageUrl = data.imageFileId;
                question.scoredQuestion = CanScore;
                question.correctAnswerRectangles = BuildCorrectAnswerRectangles();
                // The media entry points at the same image id and labels it as an uploaded JPEG
                // image.
                question.clientJsonData = new ClientJsonData() { media = new MediaData() { url = data.imageFileId, mimetype = "image/jpeg", name = "Screenshot",  provider = "UPLOAD", type = "IMAGE" } };
                return question;
            }
        }

        private List<ShapeModel> BuildCorrectAnswerRectangles()
        {
            // Flattens every rectangle of every group into one list of corner pairs, so group
            // boundaries are not kept in the export.
            List<ShapeModel> result = new List<ShapeModel>();
            foreach (TWHotSpotQuestionModel.HotSpotGroup g in data.areas.group)
            {
                foreach (TWHotSpotQuestionModel.HotSpotRectangle r in g.shapes)
                {
                    ShapeModel sm = new ShapeModel();
                    sm.topLeft = new PointModel(r.topLeft);
                    sm.bottomRight = new PointModel(r.bottomRight);
                    result.Add(sm);
                }
            }
            return result;
        }

        /// <summary>
        ///   AddsValue raised by the client to the question.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="device">The device.</param>
        public override void AddResponse(string userId, string deviceId, string[] response)
        {
            // Only the first string is read, and it holds "x,y" in percent: "25.5,40" becomes the
            // point (0.255, 0.40). Missing, short or unparseable input is dropped without error,
            // and any fields after the second are ignored.
            if (response == null || response.Length == 0 || response[0] == null)
                return;

            string[] rs = response[0].Split(new char[] { ',' });
            if (rs.Length < 2)
                return;

            float x;
            float y;
            // InvariantCulture makes the decimal separator a period whatever the server's locale.
            if (!float.TryParse(rs[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(rs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return;

            x = x / 100.0F;
            y = y / 100.0F;
            AddPointResponse(userId, deviceId, new PointModel(x, y));            
        }

        protected virtual bool IsPointValid(PointModel response)
        {
            // Both coordinates must lie in 0..1 inclusive, i.e. 0–100 percent before scaling;
            // "150,20" becomes x = 1.5 and is rejected.
            if (response.x < 0 || response.x > 1)
                return false;

            if (response.y < 0 || response.y > 1)
                return false;

            return true;
        }

        /// <summary>
        ///   Adds a value response to the question
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="userId">The user id.</param>
        /// <param name="device">The device.</param>
        public void AddPointResponse(string userId, string deviceId, PointModel response)
        {
            // Invalid points are discarded before the lock is taken, and the caller gets no
            // signal.
            if (IsPointValid(response))
            {
                responseLock.WaitOne();
                try
                {
                    // Responses are keyed by user id only, so a second click from the same user,
                    // even from another device, overwrites the stored point instead of adding one.
                    if (!responses.ContainsKey(userId))
                    {
                        SessionParticipant participant = PollingSession.FindParticipant(userId, deviceId);
                        PointResponse r = new PointResponse(this, participant, response);
                        responses.Add(userId, r);
                        HandleAddedResponse(participant, r);
                    }
                    else
                    {
                        //  We have a new value for the same client device id.  Update the client value
                        //  in the responses.
                        SessionParticipant participant = PollingSession.FindParticipant(userId, deviceId);
                        ((PointResponse)responses[userId]).pointResponse = response;
                        // HandleAddedResponse also runs for updates, still inside the lock.
                        HandleAddedResponse(participant, (PointResponse)responses[userId]);
                    }
                }
                finally
                {
                    responseLock.Release();  // release lock
                }
            }
        }

        public override int ResponderCount
        {
            get
            {
                return responses.Count;
            }
        }

        protected override TWResults GenerateResults(bool isFinal)
        {
            int correctAnswerCount = 0;
            TWResults r = new TWResults();

            responseLock.WaitOne();
            try
            {
                r.responses = new List<string>();
                r.correctPoints = new List<PointF>();
                r.incorrectPoints = new List<PointF>();
                r.otherPoints = new List<PointF>();
                foreach (PointResponse pr in responses.Values)
                {
                    // Before the final pass, or when no area is defined, points are only collected
                    // for display, and no response is judged or scored.
                    if ((data.areas.group.Count == 0) ||
                        (!isFinal))
                    {
                        r.otherPoints.Add(new PointF(pr.pointResponse.x, pr.pointResponse.y));
                        
                    }
                    else
                    {
                        if (isFinal)
                        {
                            bool correct = false;
                            foreach (TWHotSpotQuestionModel.HotSpotGroup g in data.areas.group)
                            {
                                // A point counts once even if several groups contain it, because
                                // the loop stops at the first match.
                                if (g.Contains(pr.pointResponse.x, pr.pointResponse.y))
                                {
                                    correctAnswerCount++;
                                    correct = true;
                                    r.correctPoints.Add(new PointF(pr.pointResponse.x, pr.pointResponse.y));
                                    break;
                                }
                            }

                            if (!correct)
                                r.incorrectPoints.Add(new PointF(pr.pointResponse.x, pr.pointResponse.y));

                            pr.isCorrect = correct;
                            // Flat scoring: a correct point earns Points, and any other point
                            // earns IncorrectPoints.
                            pr.score = correct ? Points : IncorrectPoints;
                        }
                    }
                }
            }
            finally
            {
                responseLock.Release();  // release lock
            }

            r.Defaults = false;
            // responseCount never drops below 1, so a question without responses reports 1 here
            // while responderCount reports 0.
            int total = (responses.Count == 0) ? 1 : responses.Count;
            r.responseCount = total;
            r.responderCount = responses.Count;
            r.highest = 2;

            // Without areas, a single Responses entry holds the total. With areas, the Correct and
            // Incorrect entries split it; before the final pass the correct count is still zero,
            // so every response falls under Incorrect.
            if (data.areas.group.Count == 0)
            {
                r.results.Add(new TWResults.TWResult(Translations.Responses, null, responses.Count));
            }
            else
            {
                r.results.Add(new TWResults.TWResult(Translations.Correct, null, correctAnswerCount));
                r.results.Add(new TWResults.TWResult(Translations.Incorrect, null, responses.Count - correctAnswerCount));
            }
            // Scores are pushed to the session only on the final pass, and only after the lock has
            // been released.
            if (isFinal)
                PollingSession.UpdateScores(this);

            return r;
        }

        /// <summary>
        /// Checks the validaty of the image to be used on a hot spot By making sure its a valid image,
        /// that it isn't too big AFTER resizing, and that it will work with android, iOS, and web 
        /// </summary>
        /// <returns>String == the path of the validated image, or null on errors</returns>
        public static string ValidateImage(string stagedImage)
        {
            // Returns the path of a new JPEG in the temp folder, or null when loading, compressing
            // or saving throws, for example when the file is not an image.
            string validatedImage = null;

            //compress image
            try
            {
                System.Drawing.Image resizedImage = CompressImage(new Bitmap(stagedImage));

                //set _validatedImage to thhat compressed image
                validatedImage = Path.GetTempFileName() + ".jpg";
                resizedImage.Save(validatedImage, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            catch (Exception)
            {
                validatedImage = null;
                //error loading image
            }

            return validatedImage;
        }

        /// Used to adjust images for rotation.
        /// <summary>Compresses the image.</summary>
        /// <param name="image">The image.</param>
        /// <returns>
        ///   <br />
        /// </returns>
        private static Image CompressImage(Image image)
        {
            // Property 274 is handled only when present, and its first byte picks one of eight
            // RotateFlip cases. Values outside 1–8 leave the pixels untouched. The property is
            // removed either way, so the saved image carries no stale rotation data.
            if (Array.IndexOf(image.PropertyIdList, 274) > -1)
            {
                var orientation = (int)image.GetPropertyItem(274).Value[0];
                switch (orientation)
                {
                    case 1:
                        // No rotation required.
                        break;
                    case 2:
                        image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        break;
                    case 3:
                        image.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        break;
                    case 4:
                        image.RotateFlip(RotateFlipType.Rotate180FlipX);
                        break;
                    case 5:
                        image.RotateFlip(RotateFlipType.Rotate90FlipX);
                        break;
                    case 6:
                        image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        break;
                    case 7:
                        image.RotateFlip(RotateFlipType.Rotate270FlipX);
                        break;
                    case 8:
                        image.RotateFlip(RotateFlipType.Rotate270FlipNone);
                        break;
                }
                // This EXIF data is now invalid and should be removed.
                image.RemovePropertyItem(274);
            }

            // Images within both bounds pass through unscaled. Otherwise one factor, the smaller
            // ratio, scales both sides so the aspect ratio is kept: 2000×1000 gives ws 0.64 and hs
            // 0.72, so s is 0.64, which yields about 1280×640.
            if ((image.Size.Width > TWHotSpotQuestion.MAX_HOTSPOT_WIDTH) || (image.Size.Height > TWHotSpotQuestion.MAX_HOTSPOT_HEIGHT))
            {
                float ws = (float)TWHotSpotQuestion.MAX_HOTSPOT_WIDTH / (float)image.Size.Width;
                float hs = (float)TWHotSpotQuestion.MAX_HOTSPOT_HEIGHT / (float)image.Size.Height;
                float s = Math.Min(ws, hs);

                image = DrawingCommon.ScaleImageAndDPI(ref image, new SizeF(s, s));
            }
            return image;
        }


        #endregion
    }
}
