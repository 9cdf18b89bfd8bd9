/*
 * Checks whether a linked slide's PrimarySource equals a given slide id or is a key in a sorted
 * list of ids.
 */
using System.Collections.Generic;

#nullable disable
namespace TalsaLix
{
    internal static class LinkedSlides
    {
        public static bool Uses(ILinkedSlide slide, SortedList<string, string> slideIds) => slideIds.ContainsKey(slide.PrimarySource);

        public static bool Uses(ILinkedSlide slide, string slideId) => slideId == slide.PrimarySource;
    }
}
