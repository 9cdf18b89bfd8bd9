using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.Slides;
using TalsaLix.Utilities;
using Xunit;

// The add-in keeps its state in static classes (ControlModule), so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalsaLix.Tests
{
    /// <summary>
    /// The add-in's core as the host joins it: the stand-in Application handed to ControlModule
    /// (which joins its events), the ribbon built by Connect, and the task pane's TWSelectedSlides.
    /// </summary>
    public class CoreTests
    {
        private readonly Application app = new Application();
        private readonly Presentation presentation;

        public CoreTests()
        {
            LorvoniaAnalytics.TWAnalytics.Initialize("1.0", app.Version);
            ControlModule.powerPointApp = app;
            presentation = app.AddPresentation();
        }

        [Fact]
        public void RibbonXmlNamesOnlyCallbacksConnectHas()
        {
            string xml = ((IRibbonExtensibility)new Connect()).GetCustomUI("Microsoft.PowerPoint.Presentation");

            var callbacks = XDocument.Parse(xml).Descendants().Attributes()
                .Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get"))
                .Select(a => a.Value).Distinct().ToList();
            Assert.Contains("callbackGetScreenTip", callbacks);
            Assert.All(callbacks, name => Assert.NotNull(typeof(Connect).GetMethod(name)));
        }

        [Fact]
        public void HostsNewSlideEventGivesTheCopiedPollingSlideAFreshQuestionId()
        {
            Slide ppSlide = PollingSlide.CreateSlide(TPSlideType.MultiChoiceSlide, null).PPSlide;
            string original = PollingSlide.LoadSlide(ppSlide).LorvoniaQuestionID;

            app.RaisePresentationNewSlide(ppSlide);

            Assert.NotEqual(original, PollingSlide.LoadSlide(ppSlide).LorvoniaQuestionID);
        }

        [Fact]
        public void HostsBeforeSaveEventWritesTheAddinsVersionTags()
        {
            presentation.Tags.Add(TWPresentation.VersionTag, "7");

            app.RaisePresentationBeforeSave(presentation);

            Assert.Equal(ControlModule.AppLongName, presentation.Tags[TWPresentation.LastSaveProduct]);

            // A presentation without the version tag is not a polling one and gets no tags.
            Presentation plain = app.AddPresentation();
            app.RaisePresentationBeforeSave(plain);
            Assert.True(string.IsNullOrEmpty(plain.Tags[TWPresentation.LastSaveProduct]));
        }

        [Fact]
        public void SelectedSlidesReportTheSelectedPollingSlidesSettings()
        {
            MultipleChoiceSlide first = (MultipleChoiceSlide)PollingSlide.CreateSlide(TPSlideType.MultiChoiceSlide, null);
            MultipleChoiceSlide second = (MultipleChoiceSlide)PollingSlide.CreateSlide(TPSlideType.MultiChoiceSlide, null);
            first.CorrectPoints = 3;
            TWSelectedSlides selected = new TWSelectedSlides();
            selected.AddSlide(first);

            Assert.Same(first, selected.SoloMultipleChoiceSlide);
            Assert.Equal(3, selected.CorrectPoints);

            // Settings that differ between the selected slides read as null (mixed).
            selected.AddSlide(second);
            Assert.Null(selected.CorrectPoints);
        }

        [Fact]
        public void SettingChangedThroughSelectedSlidesIsSavedToTheSlidesTags()
        {
            PollingSlide slide = (PollingSlide)PollingSlide.CreateSlide(TPSlideType.ShortAnswerSlide, null);
            TWSelectedSlides selected = new TWSelectedSlides();
            selected.AddSlide(slide);

            selected.CorrectPoints = 7;

            Assert.Equal(7, PollingSlide.LoadSlide(slide.PPSlide).CorrectPoints);
        }
    }
}
