/*
 * Loads a CSV table of sound parameters and turns each entry's gear noise frequency into a speed
 * through a gearing constant. From that it builds per-entry pitch and volume curves for a chart,
 * plus CSV and setting-text exports. CsvParamsLoad must run first: it sets Diameter and
 * LargeGearteeth, which recompute the constant, and fills the parameter list filtered,
 * deduplicated and sorted by ascending frequency. CreateGraphData turns that list into GraphData
 * curves that DrawChart passes to the DrawGraph, and the export methods read the same list and
 * constant. Neighbouring entries in the sorted list decide where each sound fades in and out.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using MyMath;
using MyFileIO;
using MyGraphics;

namespace BveTool
{
	class MotornoiseDataMakerMain
	{
		private int largeGearteeth;
		private double diameter;
		private double speed;
		private double frequency;
		private double speedRate;
		private double constant;
		private int maxIndex;
		/// <summary>
		/// Assigned nowhere in the code shown.
		/// </summary>
		private string statusLabel = "";
		/// <summary>
		/// Set only by the bitmap constructor, so DrawChart and GetInfoLabelString need an instance
		/// built that way.
		/// </summary>
		private MyGraphics.DrawGraph dg;
		/// <summary>
		/// Filled by CreateGraphData, one GraphData per parameter entry, ordered by Index.
		/// </summary>
		private List<GraphData> mngdList;
		private List<MotornoiseParameters> motornoiseParametersList;

		//-------------------------------------------------------------
		// 変数
		//-------------------------------------------------------------

		private string encodingString = "";
		private string outputHeaderVersion = "1.00";
		/// <summary>
		/// Stays empty until a decimalplaces value of zero or more is read, so speeds are then
		/// formatted with the default ToString output.
		/// </summary>
		private string speedFormat = "";
			
		//-------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------

		/// <summary>
		/// メインフォームに対して処理を行うイベントを登録・解除します
		/// </summary>
		public event EventHandler Paint;

		/// <summary>
		/// パラメータ情報のリストを取得します。
		/// </summary>
		public List<MotornoiseParameters> MotornoiseParamaterList
		{
			get { return motornoiseParametersList; }
		}

		public List<GraphData> MotorNoiseGraphDataList
		{
			get { return mngdList; }
		}

		//-------------------------------------------------------------
		// メソッド
		//-------------------------------------------------------------

		/// <summary>
		/// MotornoiseDataMakerMainクラスの新しいインスタンスを初期化します。
		/// </summary>
		public MotornoiseDataMakerMain(Bitmap bitmap, EventHandler refleshImage)
		{

			//--------------------------------------
			//描画処理を設定する
			//--------------------------------------
			dg = new MyGraphics.DrawGraph( bitmap );
			// The x range of 160 matches the 0 to 160 sampling loops in CreateGraphData.
			dg.MaxX = 160;
			dg.MaxY = 4;
			dg.IntervalY = 0.5;
			dg.RefleshImage += refleshImage;
			dg.NewDraw();
		}
		public MotornoiseDataMakerMain()
		{
		}

		//-------------------------------------------------------------
		// プロパティ
		//-------------------------------------------------------------

		public double Constant
		{
			get { return constant; }
			set { constant = value; }
		}
		
		public int MaxIndex
		{
			get { return maxIndex; }
		}

		public int LargeGearteeth
		{
			get { return largeGearteeth; }
			set
			{
				largeGearteeth = value;
				// While largeGearteeth is still 0, setting Diameter first makes this a double
				// division by zero; CsvParamsLoad sets LargeGearteeth after Diameter, so the final
				// constant uses both values.
				constant = diameter / largeGearteeth / 88.17183847291003;
			}
		}
		
		public double Diameter
		{
			get { return diameter; }
			set
			{
				diameter = value;
				constant = diameter / largeGearteeth / 88.17183847291003;
			}
		}

		public double Speed
		{
			get { return speed; }
			set { speed = value; }
		}

		public double Frequency
		{
			get { return frequency; }
			set { frequency = value; }
		}
		
		public double SpeedRate
		{
			get { return speedRate; }
			set { speedRate = value; }
		}

		//-------------------------------------------------------------
		// メソッド
		//-------------------------------------------------------------
		
		public double FreqToSpeed(double frequency)
		{
			try
			{
				// Speed is frequency times the constant, and SpeedToFreq divides by it, so the two
				// are inverses for a nonzero constant.
				return frequency * constant;
			}
			catch
			{
				return 0;
			}
		}

		public double SpeedToFreq(double speed)
		{
			try
			{
				return speed / constant;
			}
			catch
			{
				return 0;
			}
		}

		public string FreqToToneString(double freq)
		{
			if (freq <= 0) return "-";

			// The loops fold the frequency by octaves into 440 to 880 before matching. For
			// example, 1000 halves to 500.
			while (freq < 440)
			{
				freq *= 2;
			}
			while (freq > 880)
			{
				freq /= 2;
			}

			string[] tones = new string[] { "A / ラ", "A# / ラ♯", "B / シ", "C / ド", "C# / ド♯", "D / レ", "D# / レ♯", "E / ミ", "F / ファ", "F# / ファ♯", "G / ソ", "G# / ソ♯" };

			for (int i = 0; i < 12; i++)
			{
				// Each bin spans half a semitone on either side of A plus i semitones. For i = 2
				// that is about 479.8 to 508.4, so 500 gives "B / シ".
				double freqMin = 440 * Math.Pow(2, (2 * i - 1) / 24.0);
				double freqMax = 440 * Math.Pow(2, (2 * i + 1) / 24.0);
				if (freq > freqMin && freq <= freqMax)
				{
					return tones[i];
				}
			}

			// Values above the last bin's upper edge (about 855) up to 880 fall through to here
			// and count as A.
			return tones[0];
		}
		
		/// <summary>
		/// CSVファイルを読み込みます。
		/// </summary>
		/// <param name="path">対象ファイルのパス。</param>
		/// <returns>成否。</returns>
		public bool CsvParamsLoad(string path)
		{
			if ( ! FilePathManager.CheckExtension( path, ".csv" ) && ! FilePathManager.CheckExtension( path, ".txt" ) )
			{
				MessageBox.Show( path + "は有効なパラメータファイルではありません。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return false;
			}

			// An empty result means the header check failed, and the load aborts.
			encodingString = HeaderManager.CheckHeader( path, "Motornoise Data Maker Parameter Table 1.00" );
			if ( encodingString == "" )
			return false;

			CsvData csvData = new CsvData(path, encodingString);

			int nOfSounds = -1; // 0スタート補正のため-1スタート
			// nOfSounds only proves that at least one row has a non-negative soundindex; if none
			// does, the load fails.
			for (int i = 0; i < csvData.MaxRow - 1; i++)
			{
				int currentIndex = csvData.GetIntByLabel("soundindex", i, -1);
				if (nOfSounds < currentIndex)
				{
					nOfSounds = currentIndex;
				}
			}
			if (nOfSounds == -1) return false;

			// Zero, negative or missing values fall back to 820 here and 90 for speed below.
			if (csvData.GetDoubleByLabel("wheeldiameter", 0, 0) > 0)
			{
				Diameter = csvData.GetDoubleByLabel("wheeldiameter", 0, 0);
			}
			else
			{
				Diameter = 820;
			}
			if (csvData.GetDoubleByLabel("trainspeed", 0, 0) > 0)
			{
				Speed = csvData.GetDoubleByLabel("trainspeed", 0, 0);
			}
			else
			{
				Speed = 90;
			}
			if (csvData.GetIntByLabel("largegearteeth", 0, 0) > 0)
			{
				LargeGearteeth = csvData.GetIntByLabel("largegearteeth", 0, 0);
			}
			else
			{
				// Without a large-gear count, it is derived from small teeth times gear ratio and
				// rounded to the nearest tooth. For example, 14 × 6.07 = 84.98 gives 85.
				LargeGearteeth = (int)Math.Round(csvData.GetIntByLabel("smallgearteeth", 0, 0) * csvData.GetDoubleByLabel("gearratio", 0, 0));
			}
			// A missing, zero or negative count falls back to 99.
			if (LargeGearteeth <= 0) LargeGearteeth = 99;

			// The default of -1 leaves speedFormat unchanged. For example, 2 gives the format
			// "0.00".
			int decimalPlaces = csvData.GetIntByLabel("decimalplaces", 0, -1);
			if (decimalPlaces == 0)
			{
				speedFormat = "0";
			}
			else if (decimalPlaces > 0)
			{
				speedFormat = "0." + new string('0', csvData.GetIntByLabel("decimalplaces", 0, 0));
			}

			// csvから、有効なデータのみを取り出してリストに保存
			this.motornoiseParametersList = new List<MotornoiseParameters>();
			// Each entry is read in its own try block, so one bad entry is skipped without
			// stopping the rest.
			for ( int i = 0; i < csvData.MaxColumn; i++ )
			{
				try {
				MotornoiseParameters motornoiseParameters = new MotornoiseParameters();
				motornoiseParameters.Index = csvData.GetIntByLabel("soundindex", i, -1);
				motornoiseParameters.FileName = csvData.GetStringByLabel("motornoisefilename", i, "Motor" + motornoiseParameters.Index.ToString() + ".wav");
				motornoiseParameters.Label = csvData.GetStringByLabel("label", i, "");
				motornoiseParameters.GearmeshFrequency = csvData.GetDoubleByLabel("gearnoisefrequency", i, 0);
				if (motornoiseParameters.Label == "")
					motornoiseParameters.Label = Path.GetFileNameWithoutExtension(motornoiseParameters.FileName);

				// Only entries with a positive frequency and a non-negative index are kept.
				if (motornoiseParameters.GearmeshFrequency > 0
					&& motornoiseParameters.Index >= 0)
				{
					this.motornoiseParametersList.Add(motornoiseParameters);
				}
				}
				catch
				{}
			}

			//ギア音周波数が同値のものを除去
			this.motornoiseParametersList = this.motornoiseParametersList.GroupBy(elem => elem.GearmeshFrequency)
				.Select(elem => elem.ElementAt(0)).ToList<MotornoiseParameters>();

			//インデックスが同値のものを除去
			this.motornoiseParametersList = this.motornoiseParametersList.GroupBy(elem => elem.Index)
				.Select(elem => elem.ElementAt(0)).ToList<MotornoiseParameters>();

			//ギア音周波数でソート
			this.motornoiseParametersList = this.motornoiseParametersList
				.OrderBy(elem => elem.GearmeshFrequency)
				.ToList<MotornoiseParameters>();

			// Nothing usable, e.g. indexes without a positive gearnoisefrequency, fails the load.
			if (this.motornoiseParametersList.Count == 0) return false;
			this.maxIndex = this.motornoiseParametersList.Max(elem => elem.Index);

			return true;
		}
		
		//-------------------------------------------------------------
		// 描画を行うメソッド
		//-------------------------------------------------------------
		public void CreateGraphData()
		{
			if (motornoiseParametersList == null) return;
			
			//
			// 各ファイルごとのグラフ情報を作る
			//
			mngdList = new List<GraphData>();
			for (int i = 0; i < motornoiseParametersList.Count; i++)
			{
				GraphData data = new GraphData();
				data.Index = motornoiseParametersList[i].Index;

				SortedList<double, double> speedDataList = new SortedList<double, double>();
				SortedList<double, double> volDataList = new SortedList<double, double>();
				speedDataList[0] = 0;
				// The pitch line runs from (0,0) to (speed, speed / FreqToSpeed(f)). SortedList
				// assignment overwrites a duplicate key, so a speed of 0 replaces the origin
				// point.
				speedDataList[speed] = speed / FreqToSpeed(motornoiseParametersList[i].GearmeshFrequency);

				double rate = speedRate > 0 ? speedRate : 1;

				// Volume rises from 0 at the previous entry's speed to 1 at this entry's speed and
				// falls to 0 at the next one. For frequencies 100 and 200, a constant of 0.1 and
				// rate 1, entry 0 gets (0,0),(10,1),(20,0) and entry 1 gets (10,0),(20,1),(30,1).
				if (i == 0)
				{
					volDataList[0] = 0;
					volDataList[FreqToSpeed(motornoiseParametersList[i].GearmeshFrequency) * rate] = 1;
					if (motornoiseParametersList.Count > 1)
					{
						volDataList[FreqToSpeed(motornoiseParametersList[i + 1].GearmeshFrequency) * rate] = 0;
					}
				}
				else
				{
					volDataList[FreqToSpeed(motornoiseParametersList[i - 1].GearmeshFrequency) * rate ] = 0;
					volDataList[FreqToSpeed(motornoiseParametersList[i].GearmeshFrequency) * rate] = 1;
					if (i < motornoiseParametersList.Count - 1)
					{
						volDataList[FreqToSpeed(motornoiseParametersList[i + 1].GearmeshFrequency) * rate] = 0;
					}
					else
					{
						// The last entry gets a second point at volume 1, 10 units further on, so
						// it stays on at high speed.
						volDataList[FreqToSpeed(motornoiseParametersList[i].GearmeshFrequency) * rate + 10] = 1;
					}
				}

				Func<double, double> funcSpeedFreq = MyMath.FuncManager.GetLerpFromSortedList(speedDataList, 0);
				// The interpolated volume is capped at 1.
				Func<double, double> funcVol = (z) =>
					{
						double ret = MyMath.FuncManager.GetLerpFromSortedList(volDataList, 0)(z);
						if (ret > 1)
							return 1;
						else
							return ret;
					};

				List<double> pointListX = new List<double>();
				List<double> pointListY = new List<double>();

				// Pitch is plotted only at speeds where the volume is above zero, so each pitch
				// curve covers just the range where its sound plays.
				for (double x = 0; x < 160; x += 0.2)
				{
					if (funcVol(x) > 0)
					{
						pointListX.Add(x);
						pointListY.Add(funcSpeedFreq(x));
					}
				}
				data.PointXList.Add(pointListX);
				data.PointYList.Add(pointListY);
				// The pitch curve uses a 3-pixel pen and the volume curve a 1-pixel pen, both at
				// half brightness, in the same order as the point lists.
				data.PenList.Add(new Pen(Utility.ConvertColorBrightness(MyGraphics.BveToolColor.GetColor(data.Index), 0.5), 3));

				pointListX = new List<double>();
				pointListY = new List<double>();

				for (double x = 0; x < 160; x += 0.2)
				{
					pointListX.Add(x);
					pointListY.Add(funcVol(x));
				}
				data.PointXList.Add(pointListX);
				data.PointYList.Add(pointListY);
				data.PenList.Add(new Pen(Utility.ConvertColorBrightness(MyGraphics.BveToolColor.GetColor(data.Index), 0.5), 1));

				mngdList.Add(data);
			}

			// Sorting by Index lets DrawChart and callers see the entries in index order, not
			// frequency order.
			mngdList = mngdList.OrderBy(elem => elem.Index).ToList<GraphData>();
		}

		public void DrawChart(int selectedIndex)
		{
			if (mngdList == null) return;

			// 描画初期化
			dg.ClearCurve();
			
			//
			// 通常時に描画を行う
			//
			foreach (GraphData data in mngdList)
			{
				for (int i = 0; i < data.PenList.Count; i++)
				{
					dg.AddCurve(data.PenList[i], data.PointXList[i].ToArray(), data.PointYList[i].ToArray());
				}
			}

			//
			// 選択されている項目があれば強調表示を行う
			//
			{
				// The selected entry is drawn again on top with copied pens in full colour,
				// leaving the stored half-brightness pens unchanged; gray pens keep their colour.
				GraphData data = mngdList.FirstOrDefault(elem => elem.Index == selectedIndex);
				if (data != null)
				{
					List<Pen> penList = new List<Pen>();
                    data.PenList.ForEach(elem => penList.Add(new Pen(elem.Color, elem.Width)));
					for (int j = 0; j < penList.Count; j++)
					{
						if (penList[j].Color != Color.Gray)
							penList[j].Color = MyGraphics.BveToolColor.GetColor(selectedIndex);
					}
					for (int i = 0; i < data.PenList.Count; i++)
					{
						dg.AddCurve(penList[i], data.PointXList[i].ToArray(), data.PointYList[i].ToArray());
					}
				}
				dg.Draw();
				// Paint is raised only after dg.Draw, so handlers see the finished image.
				if (Paint != null) Paint(this, EventArgs.Empty);
			}			
		}

		//-------------------------------------------------------------
		// ファイル書きだし
		//-------------------------------------------------------------
		
		public bool ExportMotornoise(string path)
		{
			return false;
		}
		public bool ExportFreqTable( string path )
		{
			if (exportDataTable(path, this.createFreqStringTable)) return true;
			return false;
		}
		public bool ExportVolTable( string path )
		{
			if (exportDataTable(path, this.createVolStringTable)) return true;
			return false;
		}
		public bool ExportSettingText(string path)
		{
			if (motornoiseParametersList == null || motornoiseParametersList.Count == 0) return false;

			try
			{
				using (StreamWriter sw = new StreamWriter(path))
				{
					sw.Write(CreateSettingText());
					sw.Close();
				}
			}
			catch
			{
				MessageBox.Show("ファイルの保存に失敗しました。");
			}

			return true;
		}

		/// <summary>
		/// Builds a comma-joined table: a header row of indexes, an optional label row, then the
		/// rows from createStringTable.
		/// </summary>
		private bool exportDataTable(string path, getStringTable createStringTable)
		{
			//値が無いなら何もできない
			if (motornoiseParametersList == null || motornoiseParametersList.Count == 0) return false;

			//
			//表の生成、全てstring形式
			//
			var strList = new List<List<string>>();

			//1行目 配列番号
			int columnCount = motornoiseParametersList.Max(elem => elem.Index) + 2;
			var columnHeaderList = new List<string>();
			for (int i = 0; i < columnCount; i++)
			{
				if (i == 0)	columnHeaderList.Add("#");
				else		columnHeaderList.Add((i - 1).ToString());
			}
			strList.Add(columnHeaderList);

			//2行目　label
			//ラベルが全部空白なら入力しない
			string concatenatedLabel = "";
			foreach (MotornoiseParameters param in motornoiseParametersList)
			{
				concatenatedLabel += param.Label;
			}
			// The label row is written only if at least one label is non-empty.
			if (concatenatedLabel != "")
			{
				columnHeaderList = new List<string>();
				for (int i = 0; i < columnCount; i++)
				{
					if (i == 0) columnHeaderList.Add("#");
					else
					{
						//LINQを用いて一致するラベルを検索する
						MotornoiseParameters param = motornoiseParametersList.FirstOrDefault(elem => elem.Index == i - 1);
						if (param != null)
							columnHeaderList.Add(param.Label);
						else
							columnHeaderList.Add("");
					}
				}
				strList.Add(columnHeaderList);
			}
			
			//値
			strList.AddRange(createStringTable(columnCount));

			//ファイルへの書きだし
			StringBuilder sb = new StringBuilder();
			foreach (List<string> list in strList)
			{
				// Cells are joined without quoting, and null cells come out empty.
				sb.AppendLine(string.Join(",", list.ToArray()));
			}

			try
			{
				using (StreamWriter sw = new StreamWriter(path))
				{
					sw.Write(sb.ToString());
				}
			}
			catch
			{
				MessageBox.Show("ファイルの保存に失敗しました。");
			}


			return true;
		}

		/// <summary>
		/// Produces two rows: speed 0 with every cell 0, and the current speed with each index's
		/// pitch ratio. An index with no entry gets 0.
		/// </summary>
		private List<List<string>> createFreqStringTable(int columnCount)
		{
			var strList = new List<List<string>>();

			var rowList = new List<string>();
			for (int i = 0; i < columnCount; i++)
			{
				rowList.Add("0");
			}
			strList.Add(rowList);


			rowList = new List<string>();
			for (int i = 0; i < columnCount; i++)
			{
				if (i == 0)
				{
					rowList.Add(speed.ToString(speedFormat));
				}
				else
				{
					MotornoiseParameters param = motornoiseParametersList.Where(elem => elem.GearmeshFrequency > 0).FirstOrDefault(elem => elem.Index == i - 1);
					if (param != null &&  param.GearmeshFrequency > 0)
					{
						// This ratio uses the default ToString, not speedFormat.
						rowList.Add((speed / FreqToSpeed(param.GearmeshFrequency)).ToString());
					}
					else
					{
						rowList.Add("0");
					}
				}
			}
			strList.Add(rowList);

			return strList;
		}

		private List<List<string>> createVolStringTable(int columnCount)
		{
			var strList = new List<List<string>>();

			var rowList = new List<string>();
			// Creates Count+1 rows. Row 0 is all zeros at speed 0, and row i is keyed by entry
			// i-1's speed times speedRate when that is positive.
			for (int i = 0; i < motornoiseParametersList.Count + 1; i++)
			{
				// Cells start as null and end up empty in the output unless set below.
				rowList = new string[columnCount].ToList<string>();

				if (i == 0)
				{
					rowList = rowList.Select(elem => "0").ToList<string>();
				}
				else if (speedRate > 0)
				{
					rowList[0] = (speedRate * FreqToSpeed(motornoiseParametersList[i - 1].GearmeshFrequency)).ToString(speedFormat);
				}
				else
				{
					rowList[0] = (FreqToSpeed(motornoiseParametersList[i - 1].GearmeshFrequency)).ToString(speedFormat);
				}
				strList.Add(rowList);
			}

			// Entry i in frequency order is 0 on row i, 1 on row i+1 and 0 on row i+2. With three
			// entries, the last one has no row i+2 and so stays at 1 to the end.
			for (int i = 0; i < motornoiseParametersList.Count; i++)
			{
				strList[i][motornoiseParametersList[i].Index + 1] = "0";
				// Frequencies below 10 keep a 0 on their peak row.
				if (motornoiseParametersList[i].GearmeshFrequency < 10) //周波数10未満はモーター音として扱わない
				{
					strList[i + 1][motornoiseParametersList[i].Index + 1] = "0";
				}
				else
				{
					strList[i + 1][motornoiseParametersList[i].Index + 1] = "1";
				}
				if (i + 2 < strList.Count)
				{
					strList[i + 2][motornoiseParametersList[i].Index + 1] = "0";
				}
			}
			return strList;
		}
		public string CreateSettingText()
		{
			try
			{
				string text = "[Motor]\r\n";
				// Writes one "index = file" line per entry in index order under a [Motor] section.
				// If the list is null, OrderBy throws, the exception is caught and an empty string
				// is returned.
				var sortedParamList = motornoiseParametersList.OrderBy(elem => elem.Index);

				foreach (MotornoiseParameters param in sortedParamList)
				{
					if (param.GearmeshFrequency < 0) continue;
					text += param.Index.ToString() + " = " + param.FileName + "\r\n";
				}
				return text;
			}
			catch
			{

			}
			return "";
		}
		
		//フォームから呼び出す用
		public string GetInfoLabelString(int index, MouseEventArgs e)
		{
			// Returns the cursor position as chart coordinates, with x at 2 and y at 3 decimal
			// places.
			return dg.GetCoordinateString(e, "0.00", "0.000");
		}
		
		/// <summary>
		/// The table-builder signature that ExportFreqTable and ExportVolTable pass to
		/// exportDataTable.
		/// </summary>
		private delegate List<List<string>> getStringTable(int columnCount);
	}
}
