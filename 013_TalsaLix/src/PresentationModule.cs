/*
 * Returns the 1-based index of the slide the user is on. It gives -1 when there is no active
 * presentation or reading it throws a COMException, and 0 when the presentation has no slides.
 * Otherwise the index comes from the editing window or the first slide show window.
 */
using Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;

#nullable disable
namespace TalsaLix
{
  internal static class PresentationModule
  {
    public static int CurrentSlideIndex()
    {
      int num = -1;
      Presentation activePresentation;
      try
      {
        activePresentation = ControlModule.powerPointApp.ActivePresentation;
      }
      catch (COMException)
      {
        activePresentation = null;
      }
      if (activePresentation == null)
        num = -1;
      else if (activePresentation.Slides.Count == 0)
      {
        num = 0;
      }
      else if (ControlModule.powerPointApp.SlideShowWindows.Count == 0)
      {
        // With several panes the second is activated before reading the view. When the view has no
        // slide, or the show has ended, the slide count is returned.
        if (ControlModule.powerPointApp.ActiveWindow.Panes.Count > 1)
          ControlModule.powerPointApp.ActiveWindow.Panes[2].Activate();
        if (ControlModule.powerPointApp.ActiveWindow.View.Slide != null)
          num = ControlModule.powerPointApp.ActiveWindow.View.Slide.SlideIndex;
        else
          num = ControlModule.powerPointApp.ActiveWindow.Presentation.Slides.Count;
      }
      else if (ControlModule.powerPointApp.SlideShowWindows[1].View.State != PpSlideShowState.ppSlideShowDone && ControlModule.powerPointApp.SlideShowWindows[1].View.Slide != null)
        num = ControlModule.powerPointApp.SlideShowWindows[1].View.Slide.SlideIndex;
      else
        num = ControlModule.powerPointApp.SlideShowWindows[1].Presentation.Slides.Count;
      return num;
    }
  }
}
