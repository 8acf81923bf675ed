using System.Collections.Generic;
using System.Drawing;

namespace BveTool
{
	/// <summary>
	/// 音ごとのグラフ情報。i番目の曲線はPointXList[i]、PointYList[i]の点をPenList[i]で描きます。
	/// </summary>
	class GraphData
	{
		public int Index { get; set; }
		public List<List<double>> PointXList { get; } = new List<List<double>>();
		public List<List<double>> PointYList { get; } = new List<List<double>>();
		public List<Pen> PenList { get; } = new List<Pen>();
	}
}
