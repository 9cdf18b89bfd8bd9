using TalsaLix.Slides;
using TalsaLix.Utilities;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BelriDex.Dialogs;
using static TalsaLix.LinkedSlides;

namespace TalsaLix
{
    class TWPresentation
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private static List<TWPresentation> presentations = new List<TWPresentation>();

        internal const string IGNORE_TAG = "TWIgnore";
        internal const string INFO_TAG = "TWInfo";

        internal static string VersionTag = "TPVersion";
        internal static string FullVersionTag = "TPFullVersion";
        internal static string PPTVersionTag = "PPTVersion";
        internal static string OSTag = "TPOS";
        internal static string LastSaveVersion = "TPLastSaveVersion";
        internal static string LastSaveProduct = "TPLastSaveProduct";
        internal static string PresentationGuidTag = "TPPresentationGuid";
        internal static string WasPolledTag = "WasPolled";
        internal static string HasResultsTag = "HasResults";

        public class ConvertData
        {
            public List<TWASlide> slides = new List<TWASlide>();
            public List<TWASlide> postProcess = new List<TWASlide>();
        }

        // keep track of the select slides that have been sent to the runtime UI
        public TWSelectedSlides selectedSlides = new TWSelectedSlides();

        public static ControlModule.LastSelectionData lastSelection;

        private TWASlide currentEditSlide;  // The slide currently being edited
        public TWASlide CurrentEditSlide
        {
            get { return currentEditSlide; }
            set
            {
                // Nothing is disposed when the outgoing slide is the same instance as the show
                // slide, because that reference still uses it. Instances held in
                // pollingSlideLookup belong to selectedSlides and are also kept.
                if (currentEditSlide != null && value != currentEditSlide && CurrentShowSlide != currentEditSlide)
                {
                    // If SlideID cannot be read, id stays 0. Unless 0 is a lookup key, the slide
                    // is treated as unowned and disposed.
                    int id = 0;
                    try
                    {
                        id = currentEditSlide.PPSlide.SlideID;
                    }
                    catch (COMException ex)
                    {
                        logger.Warn(ex, "Exception occurred while connecting to current edit slide.");
                    }

                    if (!selectedSlides.pollingSlideLookup.ContainsKey(id))
                    {
                        // We created a new TWASlide instance to show properties or check for question changes.
                        // It needs to be disposed.
                        currentEditSlide.Dispose();
                    }
                }

                currentEditSlide = value;
                // The first non-null edit slide marks the presentation as polling and writes the
                // version tags straight away.
                if (!isLorvoniaPointPresentation && currentEditSlide != null)
                {
                    isLorvoniaPointPresentation = true;
                    Save();
                }
            }
        }

        private TWASlide currentShowSlide; // The slide currently being shown
        public TWASlide CurrentShowSlide
        {
            get { return currentShowSlide; }
            set
            {
                // This mirrors the CurrentEditSlide setter: an instance shared with the edit
                // slide, or owned by selectedSlides, is not disposed here.
                if (currentShowSlide != null && value != currentShowSlide && currentShowSlide != currentEditSlide)
                {
                    int id = 0;
                    
                    try
                    {
                        id = currentShowSlide.PPSlide.SlideID;
                    }
                    catch (COMException ex)
                    {
                        logger.Error(ex, "Exception occurred while retrieving current show slide.");
                        id = 0;
                    }

                    if (!selectedSlides.pollingSlideLookup.ContainsKey(id))
                    {
                        // We created a new TWASlide instance to show properties or check for question changes.
                        // It needs to be disposed.
                        currentShowSlide.Dispose();
                    }
                }

                currentShowSlide = value;
                if (currentShowSlide != null && currentShowSlide.PPSlide.SlideIndex == 3)
                {
                    System.Threading.Thread.Sleep(1);
                }
                if (!isLorvoniaPointPresentation)
                {
                    isLorvoniaPointPresentation = true;
                    Save();
                }
            }
        }

        protected bool isLorvoniaPointPresentation;

        /// <summary>
        /// Actual PowerPoint presentation
        /// </summary>
        public Presentation ppPresentation;

        /// <summary>
        /// Wrappers are matched with Equals on the COM presentation, so repeated calls for one
        /// presentation return the same TWPresentation and its cached slides.
        /// </summary>
        public static TWPresentation Load(Presentation presentation)
        {
            TWPresentation twPresentation = null;

            foreach (TWPresentation twp in presentations)
            {
                if (twp.ppPresentation.Equals(presentation))
                {
                    twPresentation = twp;
                    break;
                }
            }

            if (twPresentation == null)
            {
                // add the presentation to the list
                twPresentation = new TWPresentation(presentation);
                presentations.Add(twPresentation);

                // check if this presentation carries the version tag
                if (!string.IsNullOrEmpty(twPresentation.ppPresentation.Tags[TWPresentation.VersionTag]))
                {
                    twPresentation.Load();
                }
                else
                {
                    twPresentation.isLorvoniaPointPresentation = false;
                }
            }

            return twPresentation;
        }

        private TWPresentation(Presentation presentation)
        {
            ppPresentation = presentation;
        }

        /// <summary>
        /// Each slide is loaded through LoadSlide, so cached edit, show and selected instances are
        /// reused rather than duplicated. The closing Save rewrites TPOS to the current platform,
        /// so a later Load does not convert the same file again.
        /// </summary>
        private void ConvertFromMac()
        {
            ConvertData convert = new ConvertData();

            foreach (Slide slide in ppPresentation.Slides)
            {
                TWASlide twSlide = LoadSlide(slide);
                if (twSlide != null)
                {
                    twSlide.ConvertMacSlide(convert);
                    convert.slides.Add(twSlide);
                }
            }

            Save();
        }

        public void Load()
        {
            if (!string.IsNullOrEmpty(ppPresentation.Tags[TWPresentation.VersionTag]))
            {
                isLorvoniaPointPresentation = true;
                // Matches the numeric PlatformID written by Save. For example, MacOSX is stored as
                // "6", while Windows writes Win32NT as "2".
                if (ppPresentation.Tags[TWPresentation.OSTag] == ((int)PlatformID.MacOSX).ToString())
                {
                    // we saved this on a Mac.  Need to convert the slides to Windows.
                    try
                    {
                        ConvertFromMac();
                    }
                    catch (Exception ex)
                    {
                        // A failed conversion is only logged. The presentation stays flagged as
                        // polling and loading continues.
                        logger.Warn(ex, "Exception occurred while converting from Mac Slide.");
                    }
                }
            }
        }

        /// <summary>
        /// Tags are written only after the presentation is flagged. PowerPoint's Tags.Add replaces
        /// an existing tag of the same name, so repeated saves overwrite the values.
        /// </summary>
        public void Save()
        {
            if (isLorvoniaPointPresentation)
            {
                // save the version tags of this file.
                ppPresentation.Tags.Add(TWPresentation.VersionTag, "8");
                ppPresentation.Tags.Add(TWPresentation.FullVersionTag, Assembly.GetCallingAssembly().GetName().Version.ToString());
                ppPresentation.Tags.Add(TWPresentation.OSTag, ((int)Environment.OSVersion.Platform).ToString());
                ppPresentation.Tags.Add(TWPresentation.LastSaveVersion, new TPVersion().ToString());
                ppPresentation.Tags.Add(TWPresentation.LastSaveProduct, ControlModule.AppLongName);
            }
        }

        internal TWASlide LoadSlide(Slide slide, TPSlideType[] types)
        {
            TWASlide twSlide = null;

            // attempt to load the slide from the list of cached slides.  Also check to make sure that this is the type of slide we care about.
            if (CurrentEditSlide != null && slide.SlideID == CurrentEditSlide.PPSlide.SlideID)
            {
                if (types == null || types.Contains(CurrentEditSlide.SlideType))
                {
                    twSlide = CurrentEditSlide;
                }
            }
            else if (CurrentShowSlide != null && slide.SlideID == CurrentShowSlide.PPSlide.SlideID)
            {
                if (types == null || types.Contains(CurrentShowSlide.SlideType))
                {
                    twSlide = CurrentShowSlide;
                }
            }
            else
            {
                // A null types array accepts any slide type.
                twSlide = selectedSlides.LoadSlide(slide, types);
            }

            return twSlide;
        }

        internal TWASlide LoadSlide(Slide slide)
        {
            return LoadSlide(slide, null);
        }

        /// <summary>
        /// This function behaves kind of badly in that it may prompt the user to delete dependent slides.  This is not surprising, as
        /// the conducted polling slide is used as a source layout for the choice polls.  However, the rest of this software is architected
        /// with the thought that the user won't need to know about these dependencies.
        /// </summary>
        internal void HandleSlideDeletes()
        {
            try
            {
                SortedList<string, string> questions = new SortedList<string, string>();
                List<TWASlide> dependents = new List<TWASlide>();

                TPSlideType[] conductedChoiceType = { TPSlideType.MultiChoiceSlide, TPSlideType.NumericSlide };
                TPSlideType[] choiceTypes = { TPSlideType.MultiChoiceResultSlide, TPSlideType.LinkedMultipleChoiceSlide };

                // PowerPoint slide collections are 1-based.
                for (int i = 1; i <= ppPresentation.Slides.Count; ++i)
                {
                    // The filter admits only the source slide types, cast to PollingSlide here.
                    PollingSlide conductedSlide = (PollingSlide)LoadSlide(ppPresentation.Slides[i], conductedChoiceType);
                    if (conductedSlide != null)
                    {
                        // SortedList.Add throws on a duplicate key. A repeated LorvoniaQuestionID
                        // ends the method through the outer catch, and no prompt is shown.
                        questions.Add(conductedSlide.LorvoniaQuestionID, conductedSlide.LorvoniaQuestionID);
                    }
                    else
                    {
                        // Dependent types are checked only when the slide is not a conducted poll.
                        TWASlide choiceSlide = LoadSlide(ppPresentation.Slides[i], choiceTypes);
                        if (choiceSlide != null)
                        {
                            dependents.Add(choiceSlide);
                        }
                    }
                }

                // filter choice question that are already linked to an existing run-time poll
                List<TWASlide> unlinked = new List<TWASlide>();

                foreach (TWASlide slide in dependents)
                {
                    if (!Uses((ILinkedSlide)slide, questions))
                    {
                        unlinked.Add(slide);
                    }
                }

                // if there are any, prompt the user.
                if (unlinked.Count > 0)
                {
                    MessageBoxWindow.PromptData prompt = new MessageBoxWindow.PromptData();
                    prompt.Title = ControlModule.AppName;
                    if (unlinked.Count == 1)
                    {
                        prompt.Prompt = Translations.DependentSlideWarningMessage_Single;
                    }
                    else
                    {
                        // Placeholder {0} receives an empty string and {1} the count. For example,
                        // 3 unlinked slides gives "3".
                        prompt.Prompt = string.Format(Translations.DependentSlideWarningMessage, string.Empty, unlinked.Count.ToString());
                    }
                    prompt.MakeYesNo();

                    prompt.ShowDialog();

                    if (prompt.Result == 0)
                    {
                        // Deletion runs only after the scan is complete, so removing slides cannot
                        // shift the indices being read.
                        foreach (TWASlide slide in unlinked)
                        {
                            slide.PPSlide.Delete();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, including during the prompt or a deletion, is only logged, and the
                // remaining slides stay in place.
                logger.Error(ex, "Attempting to delete linked slides");
            }
        }
    }
}
