// Stand-in for the PowerPoint host application (Microsoft.Office.Interop.PowerPoint): a plain
// in-memory PowerPoint that keeps what the add-in sets and gives it back; it draws nothing.
// The host (a test or the example) creates it with AddPresentation and raises the application
// events with the Raise* methods. It starts no slide show: no SlideShowWindow is created, so
// SlideShowWindows stays empty and SlideShowBegin and SlideShowEnd never fire. The show's members
// are here for the add-in's code: View.Next, Previous and GotoSlide move through clicks and slides
// and raise the show's events as PowerPoint does: SlideShowOnNext and SlideShowNextBuild (or
// SlideShowOnPrevious) for a click within the slide, SlideShowNextSlide for a new slide; View.Exit
// marks the show done.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_NewPresentationEventHandler(Presentation Pres);
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationBeforeSaveEventHandler(Presentation Pres, ref bool Cancel);
    public delegate void EApplication_PresentationBeforeCloseEventHandler(Presentation Pres, ref bool Cancel);
    public delegate void EApplication_SlideSelectionChangedEventHandler(SlideRange SldRange);
    public delegate void EApplication_PresentationNewSlideEventHandler(Slide Sld);
    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void EApplication_ColorSchemeChangedEventHandler(SlideRange SldRange);
    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowNextSlideEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowOnNextEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowOnPreviousEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowNextBuildEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowNextClickEventHandler(SlideShowWindow Wn, Effect nEffect);
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);

    public class Application
    {
        public Presentation ActivePresentation
        {
            get { return ActiveWindow?.Presentation; }
        }

        public DocumentWindow ActiveWindow { get; private set; }
        public SlideShowWindows SlideShowWindows { get; } = new SlideShowWindows();
        public COMAddIns COMAddIns { get; } = new COMAddIns();
        public LanguageSettings LanguageSettings { get; } = new LanguageSettings();
        public CommandBars CommandBars { get; } = new CommandBars();
        public string Version { get; set; } = "16.0";
        public string Build { get; set; } = "0";

        /// <summary>Closes PowerPoint; there is no process here to close.</summary>
        public void Quit()
        {
        }

        /// <summary>Host: a new, empty presentation in a new document window, which becomes active.</summary>
        public Presentation AddPresentation(string name = "Presentation1")
        {
            Presentation presentation = new Presentation(this, name);
            ActiveWindow = new DocumentWindow(presentation);
            return presentation;
        }

        public event EApplication_NewPresentationEventHandler NewPresentation;
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;
        public event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;
        public event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;
        public event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event EApplication_ColorSchemeChangedEventHandler ColorSchemeChanged;
        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;
        public event EApplication_SlideShowOnNextEventHandler SlideShowOnNext;
        public event EApplication_SlideShowOnPreviousEventHandler SlideShowOnPrevious;
        public event EApplication_SlideShowNextBuildEventHandler SlideShowNextBuild;
        public event EApplication_SlideShowNextClickEventHandler SlideShowNextClick;
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;

        /// <summary>Host: raises PresentationBeforeSave; true when a handler cancelled the save.</summary>
        public bool RaisePresentationBeforeSave(Presentation Pres)
        {
            bool cancel = false;
            PresentationBeforeSave?.Invoke(Pres, ref cancel);
            return cancel;
        }

        /// <summary>Host: raises SlideSelectionChanged.</summary>
        public void RaiseSlideSelectionChanged(SlideRange SldRange) { SlideSelectionChanged?.Invoke(SldRange); }

        /// <summary>Host: raises PresentationNewSlide.</summary>
        public void RaisePresentationNewSlide(Slide Sld) { PresentationNewSlide?.Invoke(Sld); }

        /// <summary>Raises SlideShowNextSlide.</summary>
        internal void RaiseSlideShowNextSlide(SlideShowWindow Wn) { SlideShowNextSlide?.Invoke(Wn); }

        /// <summary>Raises SlideShowOnNext.</summary>
        internal void RaiseSlideShowOnNext(SlideShowWindow Wn) { SlideShowOnNext?.Invoke(Wn); }

        /// <summary>Raises SlideShowOnPrevious.</summary>
        internal void RaiseSlideShowOnPrevious(SlideShowWindow Wn) { SlideShowOnPrevious?.Invoke(Wn); }

        /// <summary>Raises SlideShowNextBuild.</summary>
        internal void RaiseSlideShowNextBuild(SlideShowWindow Wn) { SlideShowNextBuild?.Invoke(Wn); }
    }

    public class DocumentWindow
    {
        internal DocumentWindow(Presentation presentation)
        {
            Presentation = presentation;
            View = new View(presentation);
        }

        public Presentation Presentation { get; }
        public View View { get; }

        /// <summary>The slides pane and the slide pane.</summary>
        public Panes Panes { get; } = new Panes();

        /// <summary>What Select last selected.</summary>
        public Selection Selection { get; internal set; } = new Selection(PpSelectionType.ppSelectionNone);
    }

    public class View
    {
        private readonly Presentation presentation;
        private Slide slide;

        internal View(Presentation presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>The slide in view; null when there is none (or it was deleted).</summary>
        public Slide Slide
        {
            get { return slide != null && presentation.Slides.items.Contains(slide) ? slide : null; }
            internal set { slide = value; }
        }

        public void GotoSlide(int Index)
        {
            slide = presentation.Slides[Index];
        }
    }

    public class Panes : OneBasedCollection<Pane>
    {
        internal Panes()
        {
            items.Add(new Pane());
            items.Add(new Pane());
        }
    }

    public class Pane
    {
        /// <summary>Gives the pane the focus; there is no window here.</summary>
        public void Activate()
        {
        }
    }

    public class Selection
    {
        /// <summary>A selection of the given kind (shapes, or text within the first shape).</summary>
        internal Selection(PpSelectionType type, ShapeRange shapes = null)
        {
            Type = type;
            ShapeRange = shapes;
        }

        public PpSelectionType Type { get; }
        public ShapeRange ShapeRange { get; }
    }

    public class SlideShowWindows : OneBasedCollection<SlideShowWindow>
    {
    }

    public class SlideShowWindow
    {
        public Presentation Presentation { get; }
        public SlideShowView View { get; }

        /// <summary>A window handle number; there is no real window.</summary>
        public int HWND { get; }
    }

    public class SlideShowView
    {
        private readonly Application application;
        private readonly SlideShowWindow window;
        private int clickIndex;

        public Slide Slide { get; private set; }
        public PpSlideShowState State { get; set; } = PpSlideShowState.ppSlideShowRunning;

        internal void Go(int index, int click)
        {
            Slide = window.Presentation.Slides[index];
            clickIndex = click;
            State = PpSlideShowState.ppSlideShowRunning;
        }

        public int GetClickIndex()
        {
            return clickIndex;
        }

        public void GotoClick(int Index)
        {
            clickIndex = Index;
        }

        /// <summary>The next click of the slide, else the next slide; past the last slide the show is done, then ends.</summary>
        public void Next()
        {
            if (State == PpSlideShowState.ppSlideShowDone)
            {
                Exit();
            }
            else if (clickIndex < Slide.TimeLine.MainSequence.ClickCount)
            {
                clickIndex++;
                application.RaiseSlideShowOnNext(window);
                application.RaiseSlideShowNextBuild(window);
            }
            else if (Slide.SlideIndex < window.Presentation.Slides.Count)
            {
                Go(Slide.SlideIndex + 1, 0);
                application.RaiseSlideShowNextSlide(window);
            }
            else
            {
                State = PpSlideShowState.ppSlideShowDone;
            }
        }

        /// <summary>The previous click of the slide, else the previous slide with all its clicks done.</summary>
        public void Previous()
        {
            if (clickIndex > 0)
            {
                clickIndex--;
                application.RaiseSlideShowOnPrevious(window);
            }
            else if (Slide.SlideIndex > 1)
            {
                Slide previous = window.Presentation.Slides[Slide.SlideIndex - 1];
                Go(previous.SlideIndex, previous.TimeLine.MainSequence.ClickCount);
                application.RaiseSlideShowNextSlide(window);
            }
        }

        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            Go(Index, 0);
            application.RaiseSlideShowNextSlide(window);
        }

        /// <summary>Ends the show.</summary>
        public void Exit()
        {
            State = PpSlideShowState.ppSlideShowDone;
        }
    }
}
