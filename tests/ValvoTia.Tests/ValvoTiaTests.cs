/*
 * Tests question models and questions: XML round trips, independence from the thread culture,
 * response checks, live tallies, final scoring, result storage, image downscaling, content-type
 * mapping and conversion to and from server questions. Each test builds a model, turns it into a
 * question with CreateQuestion, feeds responses through the helpers below and reads LiveResults or
 * the responses' flags after Final. Tests wrapped in InCulture("de-DE") save or parse decimals
 * while the comma is the decimal separator, so they pass only if that text is culture invariant.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using DojoPolling.Models.Questions;
using ValvoTia;
using ValvoTia.Results;
using ValvoTia.Session;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using Xunit;
using TTValueType = ValvoTia.ZenriVex.Models.TWQuestionModel.TTValueType;

public class ValvoTiaTests
{
    /// <summary>
    /// The cast assumes LoadQuestionXML returns the same concrete model type that was saved;
    /// otherwise it throws InvalidCastException.
    /// </summary>
    static T RoundTrip<T>(T model) where T : TWQuestionModel => (T)TWQuestionModel.LoadQuestionXML(model.SaveQuestionXML());

    /// <summary>
    /// Looks up IsValid by name among non-public instance methods and passes the whole string array
    /// as its single argument. If no such method exists, GetMethod returns null and the call throws
    /// NullReferenceException.
    /// </summary>
    static bool Valid(TWBaseQuestion q, params string[] response) =>
        (bool)typeof(TWBaseQuestion).GetMethod("IsValid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(q, new object[] { response });

    // AddResponse reaches PollingSession, whose participants derive from the WPF-bound
    // PelriZa.BaseAvatar and can't load under Mono: answers go straight into the question's list,
    // and final scoring is read from the responses when UpdateScores fails to load.
    static Response Answer(TWBaseQuestion q, string user, params string[] response)
    {
        var r = new Response(q, null, response);
        // Assigning by user key means a second Answer for the same user replaces that user's first
        // response instead of adding another.
        q.GetResponses()[user] = r;
        return r;
    }

    static void Final(TWBaseQuestion q)
    {
        // Only TypeInitializationException is swallowed, so any other failure during scoring still
        // fails the test.
        try { q.RecalculateResults(); } catch (TypeInitializationException) { }
    }

    static void InCulture(string name, Action action)
    {
        CultureInfo old = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
        // Restoring the culture in finally keeps de-DE from leaking into later code on this
        // thread, even when an assertion inside the action throws.
        try { action(); } finally { Thread.CurrentThread.CurrentCulture = old; }
    }

    /// <summary>
    /// Answer A is marked Correct and B keeps the default value type, which loads back as
    /// Incorrect. A limit of 1 yields a single-choice question and 2 a multiple-select one.
    /// </summary>
    static TWMultipleChoiceQuestionModel McModel(int responseLimit)
    {
        var m = new TWMultipleChoiceQuestionModel { questiontext = "Pick", responselimit = responseLimit, BulletStyle = TWBulletStyle.Alpha_Lower };
        m.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("A") { valuetype = TTValueType.Correct });
        m.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("B"));
        return m;
    }

    class Taps : TWHotSpotQuestion
    {
        public PointModel Got;
        public Taps(TWHotSpotQuestionModel m) : base(m) { }
        /// <summary>
        /// Records the point that AddResponse parsed and returns false, so the test can read the
        /// parsed coordinates.
        /// </summary>
        protected override bool IsPointValid(PointModel p) { Got = p; return false; }
    }

    [Fact]
    public void MultipleChoiceXmlKeepsAnswersValueTypesAndBulletStyle()
    {
        var back = RoundTrip(McModel(1));
        Assert.Equal("Pick", back.questiontext);
        Assert.Equal(new[] { "A", "B" }, back.answers.answer.ConvertAll(a => a.answertext));
        Assert.Equal(new[] { TTValueType.Correct, TTValueType.Incorrect }, back.answers.answer.ConvertAll(a => a.valuetype).ToArray());
        Assert.Equal(TWBulletStyle.Alpha_Lower, back.BulletStyle);
        // The Correct value type is written to the XML as -1.
        Assert.Contains("<valuetype>-1</valuetype>", back.SaveQuestionXML());
    }

    [Fact]
    public void HotSpotXmlIsTheSameUnderEveryCulture()
    {
        var m = new TWHotSpotQuestionModel();
        var g = new TWHotSpotQuestionModel.HotSpotGroup();
        // The rectangle spans x 0.1 to 0.35 and y 0.2 to 0.7, since Bottom = 0.2 + 0.5, so the
        // point (0.3, 0.6) lies inside it.
        g.Add(new TWHotSpotQuestionModel.HotSpotRectangle(new RectangleF(0.1f, 0.2f, 0.25f, 0.5f)));
        m.areas.group.Add(g);
        string xml = null;
        InCulture("de-DE", () => xml = m.SaveQuestionXML());
        var back = (TWHotSpotQuestionModel)TWQuestionModel.LoadQuestionXML(xml);
        RectangleF r = back.areas.group[0].shapes[0].RawRectangle;
        Assert.Equal(0.1f, r.X, 4);
        Assert.Equal(0.7f, r.Bottom, 4);
        Assert.True(back.areas.group[0].Contains(0.3f, 0.6f));
    }

    [Fact]
    public void MultipleChoiceValidatesAnswerNumbersAndScoresSingleAndMultipleSelect()
    {
        var q = (TWMultipleChoiceQuestion)TWBaseQuestion.CreateQuestion(McModel(1));
        // Answer numbers are one-based: with two answers only "1" and "2" pass, while "0", "3" and
        // non-numeric text fail.
        Assert.True(Valid(q, "2"));
        Assert.False(Valid(q, "3"));
        Assert.False(Valid(q, "0"));
        Assert.False(Valid(q, "x"));
        q.Points = 5;
        Response right = Answer(q, "u1", "1"), wrong = Answer(q, "u2", "2");
        // Before final scoring each answer's tally row counts one response.
        Assert.Equal(new[] { 1, 1 }, q.LiveResults.results.ConvertAll(r => r.count));
        Final(q);
        // The correct response earns the full Points value of 5 and the wrong one earns 0.
        Assert.True(right.isCorrect == true && right.score == 5);
        Assert.True(wrong.isCorrect == false && wrong.score == 0);

        var multi = TWBaseQuestion.CreateQuestion(McModel(2));
        Response both = Answer(multi, "u1", "1", "2"), one = Answer(multi, "u2", "1");
        Final(multi);
        // In multiple-select, choosing B along with A makes the response incorrect, while choosing
        // only the correct answer A counts as correct.
        Assert.False(both.isCorrect);
        Assert.True(one.isCorrect);
    }

    [Fact]
    public void NumericScoresTheRangeAndClearsAStaleCorrectFlag()
    {
        InCulture("de-DE", () =>
        {
            var q = TWBaseQuestion.CreateQuestion(new TWNumericResponseQuestionModel { minvalue = 3, maxvalue = 4 });
            // "3.5" is accepted even though de-DE would read the comma as the decimal separator,
            // which shows the value is parsed invariantly.
            Assert.True(Valid(q, "3.5"));
            Assert.False(Valid(q, "abc"));
            Response a = Answer(q, "u1", "3.5");
            TWResults live = q.LiveResults;
            Assert.Equal(1, live.correctCount);
            Assert.Equal("3 to 4", live.correctText);
            Assert.True(a.isCorrect);
            // Changing the response and reading LiveResults again recomputes the tally and clears
            // the isCorrect flag that the earlier read had set.
            a.response = new[] { "5" };
            Assert.Equal(0, q.LiveResults.correctCount);
            Assert.False(a.isCorrect);
        });
    }

    [Fact]
    public void ShortAnswerScoresKeywordsAndTalliesCaseInsensitively()
    {
        var m = new TWShortAnswerQuestionModel();
        m.keywords.keyword.Add("cat");
        var q = TWBaseQuestion.CreateQuestion(m);
        // "a Cat" and "A CAT" both contain the keyword "cat" when case is ignored, and they fold
        // into one tally row.
        Response a = Answer(q, "u1", "a Cat");
        Answer(q, "u2", "A CAT");
        Assert.Single(q.LiveResults.results);
        // The tally row is marked by the same keyword-in-text rule as the score.
        Assert.True(q.LiveResults.results[0].isCorrect);
        Final(q);
        Assert.True(a.isCorrect);
        // Running Final again after the text changes to "dog" clears the flag set by the first
        // scoring.
        a.response = new[] { "dog" };
        Final(q);
        Assert.False(a.isCorrect);
    }

    [Fact]
    public void HotSpotParsesTapsInvariantlyAndScoresByArea()
    {
        var m = new TWHotSpotQuestionModel();
        var g = new TWHotSpotQuestionModel.HotSpotGroup();
        g.Add(new TWHotSpotQuestionModel.HotSpotRectangle(new RectangleF(0, 0, 0.5f, 0.5f)));
        m.areas.group.Add(g);
        var taps = new Taps(m);
        // The tap text holds x and y separated by a comma, and each is divided by 100: 25.5
        // becomes 0.255 and 80 becomes 0.8, even under de-DE.
        InCulture("de-DE", () => taps.AddResponse("u", "d", new[] { "25.5,80" }));
        Assert.Equal(0.255f, taps.Got.x, 4);
        Assert.Equal(0.8f, taps.Got.y, 4);

        // The first point lies inside the 0 to 0.5 square; the second has x 0.75, outside it.
        var inside = new PointResponse(taps, null, new PointModel(0.25f, 0.25f));
        var outside = new PointResponse(taps, null, new PointModel(0.75f, 0.25f));
        taps.GetResponses()["u1"] = inside;
        taps.GetResponses()["u2"] = outside;
        // Before scoring, both taps are listed in otherPoints.
        Assert.Equal(2, taps.LiveResults.otherPoints.Count);
        Final(taps);
        Assert.True(inside.isCorrect);
        Assert.False(outside.isCorrect);
    }

    [Fact]
    public void ResultsAreStoredPerSlideAndFoundByQuestion()
    {
        var q = TWBaseQuestion.CreateQuestion(McModel(1));
        Answer(q, "u1", "1");
        TWResults results = q.LiveResults;
        Assert.True(results.hasCorrect);
        Assert.Equal(new[] { "A", "B" }, results.results.ConvertAll(r => r.name));
        // Results are keyed by the slide number 7 and can also be found through the question's
        // guid.
        ResultStorage.AddResult(7, results, q);
        Assert.Same(results, ResultStorage.FindResults(7).results);
        Assert.Same(q, ResultStorage.FindResultsByQuestionId(q.baseModel.guid).question);
        // After Deactivate the stored entry can still be found but reports isActive false.
        ResultStorage.Deactivate();
        Assert.False(ResultStorage.FindResults(7).isActive);
    }

    [Fact]
    public void ValidateImageWritesADownscaledJpeg()
    {
        string png = Path.GetTempFileName();
        // A 2560x1440 PNG is halved to 1280x720, which keeps the 16:9 ratio. The first two bytes,
        // FF D8, are the JPEG start-of-image marker.
        using (var big = new Bitmap(2560, 1440)) big.Save(png, ImageFormat.Png);
        string jpg = TWHotSpotQuestion.ValidateImage(png);
        byte[] bytes = File.ReadAllBytes(jpg);
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { bytes[0], bytes[1] });
        using (var img = Image.FromFile(jpg)) Assert.Equal(new Size(1280, 720), img.Size);
        // The temp files are removed only when every assertion above passes.
        File.Delete(png);
        File.Delete(jpg);
    }

    [Fact]
    public void ContentTypeTellsMultipleSelectAndTrueFalseFromMultipleChoice()
    {
        // Two answers whose texts are True and False map to TRUE_FALSE, even though neither answer
        // is marked correct.
        var trueFalse = new TWMultipleChoiceQuestionModel();
        trueFalse.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("True"));
        trueFalse.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer("False"));

        Assert.Equal("MULTIPLE_SELECT", TWQuestionModel.toContentQuestionType(TWBaseQuestion.CreateQuestion(McModel(2))));
        Assert.Equal("TRUE_FALSE", TWQuestionModel.toContentQuestionType(TWBaseQuestion.CreateQuestion(trueFalse)));
        Assert.Equal("MULTIPLE_CHOICE", TWQuestionModel.toContentQuestionType(TWBaseQuestion.CreateQuestion(McModel(1))));
    }

    [Fact]
    public void ServerQuestionsConvertBackWithTheirGuid()
    {
        var num = TWBaseQuestion.CreateQuestion(new TWNumericResponseQuestionModel { minvalue = 1, maxvalue = 2 });
        // Converting to the server question and building back from it keeps the guid and the
        // maximum value of 2.
        var numBack = (TWNumericResponseQuestion)TWBaseQuestion.BuildQuestion(num.ResponseWareQuestion);
        Assert.Equal(num.baseModel.guid, numBack.baseModel.guid);
        Assert.Equal(2, numBack.MaximumValue);

        var multi = TWBaseQuestion.BuildQuestion(TWBaseQuestion.CreateQuestion(McModel(2)).ResponseWareQuestion);
        Assert.Equal("Multiple Select", multi.QuestionTypeLabel);

        var spot = TWBaseQuestion.BuildQuestion(TWBaseQuestion.CreateQuestion(new TWHotSpotQuestionModel()).ResponseWareQuestion);
        // A hot-spot model with no areas builds back as a question that has no correct answer.
        Assert.False(spot.HasCorrect);
    }
}
