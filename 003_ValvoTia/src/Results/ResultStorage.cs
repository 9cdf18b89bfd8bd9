/*
 * Keeps question results per slide in static, process-wide state. Every added dataset is appended
 * to a list, while a sorted lookup holds only the newest dataset for each slide id. Lookups by
 * slide or by question guid read only the sorted lookup, and Deactivate marks those newest
 * datasets inactive.
 */
using System.Collections.Generic;
using ValvoTia.Results.Models;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;

namespace ValvoTia.Results
{
    public class ResultDataset
    {
        public int slideId;
        public TWResults results;
        public TWBaseQuestion question;
        public bool isActive = true;
    }

    public static class ResultStorage
    {
        private static List<ResultDataset> resultsData = new List<ResultDataset>();
        private static SortedList<int, ResultDataset> resultsLookup = new SortedList<int, ResultDataset>();

        /// <summary>
        /// Only datasets still in the lookup are marked; replaced ones left in resultsData keep
        /// their flag.
        /// </summary>
        public static void Deactivate()
        {
            foreach (var rs in resultsLookup.Values)
            {
                rs.isActive = false;
            }
        }

        public static void AddResult(int slideId, TWResults results, TWBaseQuestion question)
        {
            ResultDataset rs = new ResultDataset();
            rs.slideId = slideId;
            rs.results = results;
            rs.question = question;
            rs.isActive = true;
            resultsData.Add(rs);
            // A repeated slideId replaces the lookup entry, but the earlier dataset stays in
            // resultsData.
            if (resultsLookup.ContainsKey(slideId))
            {
                resultsLookup[slideId] = rs;
            }
            else
            {
                resultsLookup.Add(slideId, rs);
            }
        }

        public static ResultDataset FindResults(int slideId)
        {
            ResultDataset result = null;
            if (resultsLookup.ContainsKey(slideId))
            {
                result = resultsLookup[slideId];
            }
            return result;
        }

        public static ResultDataset FindResultsByQuestionId(string questionId)
        {
            ResultDataset result = null;
            // Scans in ascending slideId order and returns the first dataset whose question guid,
            // as a string, equals questionId, or null if none matches.
            foreach (var rs in resultsLookup.Values)
            {
                if (rs.question.baseModel.guid.ToString() == questionId)
                {
                    result = rs;
                    break;
                }
            }
            return result;
        }
    }
}
