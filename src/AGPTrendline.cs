using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace DORLERO
{
	//===================================================================
	// AGPTrendline (trendline of a chart, see AGPChart._Trendlines)
	//
	[Serializable]
	public class AGPTrendline
	{
		[JsonIgnore]
		[XmlIgnore]
		public int TrendSeq { get; set; } // Trendline client seq, not saved to project file, loaded programatically

		[XmlAttribute("TrendName")]
		public string TrendName // Name
		{
			get { return _TrendName; }
			set
			{
				AGPVars.IsDirty = true;
				_TrendName = !String.IsNullOrEmpty(value) ? value : String.Empty;
			}
		}
		private string _TrendName = String.Empty;

		internal AGPTrendline() { }
	}
}
