namespace BveTool
{
	/// <summary>
	/// パラメータファイルの1列分、1つの音の情報。
	/// </summary>
	class MotornoiseParameters
	{
		public int Index { get; set; }
		public string FileName { get; set; }
		public string Label { get; set; }
		public double GearmeshFrequency { get; set; }
	}
}
