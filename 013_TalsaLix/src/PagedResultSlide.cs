using System;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.RankingTables;
using TalsaLix.Slides;
using TalsaLix.Utilities;
using TalsaLix.TWCharts;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using PelvoZo;
using Microsoft.Win32;
using DojoPolling.Enums;
using NLog;

namespace TalsaLix
{
    /// <summary>
    /// Slide whose results are paged.
    /// </summary>
    abstract class PagedResultSlide : PollingSlide
    {
        /// <summary>
        /// The default number of results to display per page.
        /// </summary>
        internal static int PAGE_SIZE = 6;

        /// <summary>
        /// Whether to show the Other result.
        /// </summary>
        protected Boolean showOthers = false;

        /// <summary>
        /// Gets or sets the index into results the first displayed result is.
        /// </summary>
        public override int ResultsIndex
        {
            // A missing or non-numeric tag yields page start 0.
            get
            {
                int resultsIndex = 0;
                Int32.TryParse(_slide.Tags[RESULTS_INDEX_TAG], out resultsIndex);
                return resultsIndex;
            }

            set
            {
                int resultsIndex = value;
                // Moving past the last result wraps back to the first page; with no results the
                // index is always 0.
                if(this.lastResults == null || resultsIndex >= this.lastResults.results.Count)
                {
                    resultsIndex = 0;
                }

                else if(resultsIndex < 0)
                {
                    // Moving before the first result wraps to the start of the last page. With 14
                    // results and page size 6: 13 - 13 % 6 = 12.
                    resultsIndex = lastResults.results.Count - 1;
                    resultsIndex -= resultsIndex % PAGE_SIZE;
                }

                _slide.Tags.Add(RESULTS_INDEX_TAG, resultsIndex.ToString());
            }
        }

        /// <summary>
        /// Gets the total number of pages
        /// </summary>
        public int PageCount
        {
            // Rounds up so a partial final page counts, e.g. 14 results give 3 pages.
            get {return (int)Math.Ceiling((float)LastResults.results.Count / (float)PAGE_SIZE); }
        }

        /// <summary>
        /// Gets the current page
        /// </summary>
        public int CurrentPage
        {
            // One-based page number, e.g. index 12 with page size 6 is page 3.
            get { return ResultsIndex / PAGE_SIZE + 1; }
        }

        /// <summary>
        /// Gets the number of results to display per page.
        /// </summary>
        public override int PageSize
        {
            get { return PAGE_SIZE; }
        }

        /// <summary>
        /// Goto the next page of results
        /// </summary>
        public void NextPage()
        {
            // The setter wraps out-of-range indexes, so repeated paging cycles through the pages.
            this.ResultsIndex = this.ResultsIndex + PAGE_SIZE;
            RefreshResults();
            ControlModule.UpdateResults(this);
        }

        /// <summary>
        /// Goto the previous page of results
        /// </summary>
        public void PreviousPage()
        {
            this.ResultsIndex = this.ResultsIndex - PAGE_SIZE;
            RefreshResults();
            ControlModule.UpdateResults(this);
        }

        /// <summary>
        /// Validate slide.
        /// </summary>
        /// <returns></returns>
        public override bool ValidateSlide()
        {
            if (base.ValidateSlide())
            {
                if (FindShape("TPResults") == null
                    && FindShape("TPKeywords") == null)
                {
                    // A slide with neither its ranking table nor the older keywords shape is demoted
                    // and reported invalid.
                    this.DemoteSlide();
                    return false;
                }

                return true;
            }

            return false;
        }

        public override bool CanTransitionResults
        {
            get
            {
                TWResults results = LastResults;
                if (this.ResultDisplay == TWResultDisplay.HIDE)
                    return false;
                // Paging is only offered when results exceed a single page.
                if (results == null || results.results.Count <= PagedResultSlide.PAGE_SIZE)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Shows the results for a the current page.
        /// </summary>
        /// <param name="results">The results.</param>
        protected override void InternalShowResults(TWResults results)
        {
            if (chart != null)
            {
                // Only the current page's slice of results reaches the chart and ranking table.
                TWResults displayResult = results.Offset(ResultsIndex, PAGE_SIZE);
                chart.ShowResults(displayResult);
                var rankingTable = RankingTable.Load(this);
                if (rankingTable != null)
                    rankingTable.ShowResults(displayResult);
            }
        }

        /// <summary>
        /// Sets the animations.
        /// </summary>
        protected override void SetResultAnimations()
        {
            if (chart != null)
            {
                chart.SetAnimations();
                var rankingTable = RankingTable.Load(this);
                if (rankingTable != null)
                    rankingTable.SetAnimations();
            }
        }

        /// <summary>
        /// Handles polling opened events.
        /// </summary>
        internal override void HandlePollingOpened()
        {
            base.HandlePollingOpened();

            // Each new polling session starts from the first page.
            this.ResultsIndex = 0;
        }
    }
}
