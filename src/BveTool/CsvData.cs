/*
 * Loads delimited text from a file or a string into a table of rows of cells. It then returns
 * cells either by row and column or by a case-insensitive row label, giving fallback values
 * instead of throwing. Parse rebuilds the table, the label index and the size counters on every
 * load. After a file load, the rows are also padded, labels are indexed and the column count is
 * shrunk to the last non-empty column. Failed file loads show message boxes whose texts come from
 * the nested Resources strings, which the constructors switch to Japanese when the UI culture
 * starts with "ja".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

namespace BveTool
{
	/// <summary>
	/// CSVファイルを管理するクラス。
	/// </summary>
	class CsvData
	{
		/// <summary>
		/// Rows of cells in file order, with comment lines left out; stays null until a load or
		/// parse runs.
		/// </summary>
		private List<List<string>> stringTable;
		private Dictionary<string, int> labelDictionary; // 項目名と行番号の辞書
		/// <summary>
		/// After a file load, one past the last column that holds a non-empty cell in any row;
		/// after ParseCsvString, the cell count of the widest row.
		/// </summary>
		private int maxColumn;
		private int maxRow;

		public List<List<string>> StringList
		{
			get { return stringTable; }
		}

		public int MaxColumn
		{
			get { return maxColumn; }
		}

		public int MaxRow
		{
			get { return maxRow; }
		}

		public CsvData()
		{
			this.SetUICulture();
		}

		public CsvData(string filepath)
			: this(filepath, "UTF-8")
		{

		}

		/// <summary>
		/// The encoding name goes to Encoding.GetEncoding inside LoadCsvFile, and an unknown name
		/// falls back to UTF-8 there.
		/// </summary>
		public CsvData(string filepath, string encoding)
		{
			this.SetUICulture();
			this.LoadCsvFile(filepath, encoding);
		}

		public void LoadCsvFile(string path, string encodingString)
		{
			// An empty path returns with no dialog and leaves any earlier table in place.
			if (path == "")
			{
				return;
			}

			try
			{
				// ファイルが存在しない場合は警告ダイアログを表示する
				if (!File.Exists(path))
				{
					NotExistDialog(path);
					return;
				}

				// ファイルの中身がない場合は警告ダイアログを表示する
				var fi = new FileInfo(path);
				if (fi.Length == 0)
				{
					EmptyOpenedDialog();
					return;
				}

				// FileShare.ReadWrite lets the file be read while another program has it open for
				// writing.
				using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					var enc = Encoding.UTF8;

					try
					{
						enc = Encoding.GetEncoding(encodingString);
					}
					catch
					{
						// Shift-JISなど存在しないエンコーディング名が指定された場合、UTF-8を用いる
					}

					using (TextReader tr = new StreamReader(fs, enc))
					{
						char delim = '\t';
						// CheckExtension compares in lower case, so ".CSV" is comma-separated too;
						// any other extension is read as tab-separated.
						if (MyFileIO.FilePathManager.CheckExtension(path, ".csv"))
						{
							delim = ',';
						}
						if (MyFileIO.FilePathManager.CheckExtension(path, ".txt"))
						{
							delim = '\t';
						}
						Parse(tr, delim);
					}
				}
			}
			catch
			{
				// Any exception from opening, decoding or parsing ends the load here, before
				// padding, label indexing and the column recount.
				ReadFailedDialog();
				return;
			}

			// 列数を最大列数にそろえる
			foreach (var lineList in stringTable)
			{
				// Pads to the widest row count from Parse, so every row can be indexed up to that
				// width.
				for (var i = lineList.Count; i < maxColumn; i++)
				{
					lineList.Add("");
				}
			}

			// 行名(1列目)と行番号の辞書を作る
			for (var j = 0; j < stringTable.Count; j++)
			{
				try
				{
					// Split never returns an empty array, so column 0 always exists. A blank first
					// cell is indexed under the empty label.
					labelDictionary[stringTable[j][0].ToLower()] = j;
				}
				catch
				{
				}
			}

			// 実際に値が入っている最大の列番号を計算
			var mc = -1;
			foreach (var lineList in stringTable)
			{
				for (var i = lineList.Count - 1; i >= 0; i--)
				{
					if (lineList[i] != "")
					{
						mc = Math.Max(mc, i);
						break;
					}
				}
			}
			// Example: the widest row has 5 cells, but the last non-empty cell anywhere is at
			// index 2, so maxColumn becomes 3 while rows keep 5 cells. A table of only empty cells
			// gives 0.
			this.maxColumn = mc + 1;
		}


		/// <summary>
		/// Excel等でコピーしたデータをCsvDataとしてロードする。
		/// </summary>
		/// <param name="text">読み込む文字列</param>
		/// <param name="delimiter">区切り文字</param>
		public void ParseCsvString(string text, char delimiter)
		{
			// On this path rows keep their own lengths and the label dictionary stays empty.
			using (TextReader tr = new StringReader(text))
			{
				Parse(tr, delimiter);
			}
		}

		public string ReadString(int row, int col)
		{
			try
			{
				// An out-of-range row or column, or no table yet, yields "" through the catch.
				return stringTable[row][col];
			}
			catch
			{
				return "";
			}
		}

		public int ReadInt(int row, int col)
		{
			int result;
			try
			{
				// A cell that is not an integer leaves result at 0 from TryParse, which also uses
				// the current culture's number format.
				int.TryParse(stringTable[row][col], out result);
			}
			catch
			{
				return 0;
			}
			return result;
		}

		public double ReadDouble(int row, int col)
		{
			double result;
			try
			{
				double.TryParse(stringTable[row][col], out result);
			}
			catch
			{
				return 0;
			}
			return result;
		}

		/// <summary>
		/// 行名がlabelである行の、index + 1列目にあるstring値を返す。
		/// </summary>
		public string GetStringByLabel(string label, int index, string defaultValue)
		{
			// index counts from the column after the label: with maxColumn 4, index 0 to 2 reads
			// columns 1 to 3.
			if (index < 0 || index >= maxColumn - 1)
			{
				return defaultValue;
			}

			try
			{
				var row = 0;
				if (labelDictionary.TryGetValue(label.ToLower(), out row))
				{
					// An empty cell counts as missing and gives the default.
					if (stringTable[row][index + 1] != "")
					{
						return stringTable[row][index + 1];
					}
					return defaultValue;
				}

				return defaultValue;
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// 行名がlabelである行の、index + 1列目にある整数値を返す。
		/// </summary>
		public int GetIntByLabel(string label, int index, int defaultValue)
		{
			if (index < 0 || index >= maxColumn - 1)
			{
				return defaultValue;
			}

			try
			{
				int row;

				if (labelDictionary.TryGetValue(label.ToLower(), out row))
				{
					int result;
					// A cell that does not parse, including an empty one, gives the default rather
					// than 0.
					if (int.TryParse(stringTable[row][index + 1], out result))
					{
						return result;
					}
					else
					{
						return defaultValue;
					}
				}
				else
				{
					return defaultValue;
				}
			}
			catch
			{
				return defaultValue;
			}
		}

        /// <summary>
        /// 行名がlabelである行の、index + 1列目にある実数値を返す。
        /// </summary>
        public double GetDoubleByLabel(string label, int index, double defaultValue)
        {
            if (index < 0 || index >= maxColumn - 1)
            {
                return defaultValue;
            }

            try
            {
                int row;

                if (labelDictionary.TryGetValue(label.ToLower(), out row))
                {
                    double result;
                    if (double.TryParse(stringTable[row][index + 1], out result))
                    {
                        return result;
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
                else
                {
                    return defaultValue;
                }
            }
            catch
            {
                return defaultValue;
            }
        }

		/// <summary>
		/// 1行目の数値をキー、i番目の列の数値を値にした連想配列を返す。
		/// </summary>
		public List<SortedList<double, double>> GetSortedLists()
		{
			var result = new List<SortedList<double, double>>();
			// One list per data column: with maxColumn 3, list 0 pairs column 0 keys with column 1
			// values, and list 1 pairs them with column 2.
			for (var i = 0; i < maxColumn - 1; i++)
			{
				var sortedList = new SortedList<double, double>();
				for (var j = 0; j < maxRow; j++)
				{
					double key, value;
					// Rows whose first cell is not a number, such as headers, are skipped, and so
					// are cells past the end of a short row. A repeated key keeps the value from
					// the last row.
					if (double.TryParse(ReadString(j, 0), out key) && double.TryParse(ReadString(j, i + 1), out value))
					{
						try
						{
							sortedList[key] = value;
						}
						catch
						{
						}
					}
				}
				result.Add(sortedList);
			}

			return result;
		}

		private static void EmptyOpenedDialog()
		{
			MessageBox.Show(Resources.TextEmptyFile, Resources.TextWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private static void NotExistDialog(string path)
		{
			MessageBox.Show(String.Format(Resources.TextNotFound, path), Resources.TextWarning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		private static void ReadFailedDialog()
		{
			MessageBox.Show(Resources.TextLoadFail, Resources.TextError, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		private void Parse(TextReader tr, char delimiter)
		{
			stringTable = new List<List<string>>();
			labelDictionary = new Dictionary<string, int>();
			maxColumn = 0;
			maxRow = 0;

			// Peek returns -1 only at end of input, so a final line without a newline is still
			// read.
			while (tr.Peek() > -1)
			{
				var lineContent = tr.ReadLine().Split(delimiter);

				// コメント行は読み込まない
				if (lineContent.Length != 0)
				{
					// Only a first cell exactly equal to "#" skips the row; "#note" or " #" is
					// kept as data.
					if (lineContent[0] == "#")
					{
						continue;
					}
				}

				// 行の内容を追加する
				stringTable.Add(new List<string>(lineContent));
				maxColumn = Math.Max(maxColumn, lineContent.Length);
			}

			maxRow = stringTable.Count;
		}

		private void SetUICulture()
		{
			// The fields are static, so this switch affects every instance and stays in effect for
			// later objects.
			if (CultureInfo.CurrentUICulture.Name.IndexOf("ja") == 0)
			{
				Resources.TextError = "エラー";
				Resources.TextWarning = "警告";
				Resources.TextEmptyFile = "ファイルが空です。";
				Resources.TextNotFound = "\"{0}\"が見つかりません。";
				Resources.TextLoadFail = "ファイルの読み込みに失敗しました。";
			}
		}


		/// <summary>
		/// フォームなんて増やしたくない
		/// </summary>
		static class Resources
		{
			public static string TextError = "Error";
			public static string TextWarning = "Warning";
			public static string TextEmptyFile = "The file is empty.";
			/// <summary>
			/// {0} receives the path that was not found.
			/// </summary>
			public static string TextNotFound = "\"{0}\" is not found.";
			public static string TextLoadFail = "Failed to load the file.";
		}
	}
}
