using System;

namespace DORLERO
{
	//===================================================================
	// AGPTrendlines (view over a chart's trendlines, see AGPChart.Trendlines)
	//
	public class AGPTrendlines
	{
		internal AGPTrendlines() { }
	}
}
