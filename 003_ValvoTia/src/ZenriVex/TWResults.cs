/*
 * Holds the tallied results of a question: a list of TWResult counts, summary labels and totals,
 * and lists of points sorted into correct, incorrect and other. Sort orders entries by count,
 * highest first, and records the top count. Offset and Trim return new TWResults that share the
 * summary fields through CopyTo. They also share the same TWResult objects for a page or a leading
 * slice.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ValvoTia.ZenriVex.Models
{
    public class TWResults
    {
        public int responseCount;
        public int responderCount;
        public int offset;
        public int setSize;
        public int highest;

        public string correctLabel;
        public string correctText;
        public string correctCountLabel;
        public string correctCountText;
        public int correctCount;
        public bool hasCorrect;
        public bool Defaults;
        public bool FinalResults;

        public List<TWResult> results = new List<TWResult>();
        public List<string> responses;

        public List<PointF> correctPoints;
        public List<PointF> incorrectPoints;
        public List<PointF> otherPoints;

        /// <summary>
        /// Keeps the entries and responderCount; only responseCount and each entry's count go back
        /// to zero.
        /// </summary>
        public void Clear()
        {
            this.responseCount = 0;
            foreach (TWResult result in results)
                result.count = 0;
        }

        /// <summary>
        /// Copies summary fields and list references, so responses and the point lists are shared.
        /// It does not copy results, offset, setSize or correctCount.
        /// </summary>
        public void CopyTo(TWResults newResult)
        {
            newResult.Defaults = this.Defaults;
            newResult.FinalResults = this.FinalResults;
            newResult.responderCount = this.responderCount;
            newResult.responseCount = this.responseCount;
            newResult.correctLabel = this.correctLabel;
            newResult.correctCountLabel = this.correctCountLabel;
            newResult.correctText = this.correctText;
            newResult.correctCountText = this.correctCountText;
            newResult.highest = this.highest;
            newResult.hasCorrect = this.hasCorrect;
            newResult.responses = this.responses;

            newResult.otherPoints = this.otherPoints;
            newResult.correctPoints = this.correctPoints;
            newResult.incorrectPoints = this.incorrectPoints;
        }

        /// <summary>
        /// Returns one page of at most max entries, starting at offset. It also renumbers each
        /// paged entry's bullet to its 1-based position in the full list, and because the objects
        /// are shared, the source sees the change. With 12 entries, offset 10 and max 5, the page
        /// holds entries 10 and 11 with bullets "11" and "12", and setSize is 5.
        /// </summary>
        public TWResults Offset(int offset, int max)
        {
            TWResults newResult = new TWResults();
            this.CopyTo(newResult);

            newResult.offset = offset;
            int setStop = (max + offset) < results.Count ? max + offset : results.Count;
            for (int i = offset; i < setStop; i++)
            {
                newResult.results.Add(results[i]);
                results[i].bullet = (i + 1).ToString();
            }
            newResult.setSize = max < results.Count ? max : results.Count;
            return newResult;
        }

        /// <summary>
        /// Keeps the first max entries, or all of them if there are fewer, and leaves bullets and
        /// offset unchanged.
        /// </summary>
        public TWResults Trim(int max)
        {
            TWResults newResult = new TWResults();
            CopyTo(newResult);
            max = max < results.Count ? max : results.Count;
            for (int i = 0; i < max; i++)
            {
                newResult.results.Add(results[i]);
            }
            return newResult;
        }

        /// <summary>
        /// List.Sort is not stable, so entries with equal counts may swap places. highest is 0 when
        /// the list is empty.
        /// </summary>
        public void Sort()
        {
            results.Sort();
            if (results.Count > 0)
                highest = results[0].count;
            else
                highest = 0;
        }

        public class TWResult : System.IComparable
        {
            public string bullet;
            public string name = "";
            public int count;

            public bool isCorrect;
            public string guid;

            public TWResult() { }

            public TWResult(string Name, string Bullet, int Count)
            {
                name = Name;
                bullet = Bullet;
                count = Count;
            }

            /// <summary>
            /// Reversed comparison, so higher counts sort first. Passing something that is not a
            /// TWResult throws InvalidCastException.
            /// </summary>
            public int CompareTo(object obj)
            {
                TWResult TWResult = (TWResult)obj;
                if (count > TWResult.count)
                    return -1;
                else if (count < TWResult.count)
                    return 1;
                else
                    return 0;
            }
        }
    }
}
