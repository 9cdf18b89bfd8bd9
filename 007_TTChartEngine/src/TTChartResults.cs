using System.Collections.Generic;
using System.Drawing;

namespace TTChartEngine
{
	/// <summary>
	/// The results a chart is drawn from. Percent formats divide each count by responseCount;
	/// highest is the largest count, and a positive setsize fixes the number of bar slots.
	/// </summary>
	public class TTChartResults
	{
		public int responseCount;
		public int highest;
		public int setsize;
		public List<TTChartResult> results = new List<TTChartResult>();

		/// <summary>
		/// One answer. The engines set answerBox to the area drawn for it, as fractions of the
		/// image, so a caller can find the answer under a point.
		/// </summary>
		public class TTChartResult
		{
			public string name;
			public string bullet;
			public int count;
			public bool isCorrect;
			public RectangleF? answerBox;
			public string guid;

			public TTChartResult(string name, string bullet, int count, bool isCorrect, RectangleF? answerBox)
			{
				this.name = name;
				this.bullet = bullet;
				this.count = count;
				this.isCorrect = isCorrect;
				this.answerBox = answerBox;
			}
		}
	}
}
