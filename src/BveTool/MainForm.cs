using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MyFileIO;

namespace BveTool
{
    /// <summary>
    /// メインフォーム。グラフと設定を表示し、操作をMotornoiseDataMakerMainに渡します。
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// ヘルプの場所。実行ファイルと同じフォルダのREADME.mdです。
        /// </summary>
        private const string HelpUrl = "README.md";

        private MotornoiseDataMakerMain main;
        private XorLineDrawer xorLineDrawer;
        private string lastPath;

        private MenuStrip menuStrip;
        private PictureBox pictureBox;
        private Label indexLabel;
        private NumericUpDown indexUpDown;
        private GroupBox parameterGroupBox;
        private Label diameterLabel;
        private NumericUpDown diameterUpDown;
        private Label largeGearteethLabel;
        private NumericUpDown largeGearteethUpDown;
        private Label speedLabel;
        private NumericUpDown speedUpDown;
        private Label speedRateLabel;
        private NumericUpDown speedRateUpDown;
        private GroupBox frequencyGroupBox;
        private NumericUpDown frequencyUpDown;
        private Label frequencyLabel;
        private Label infoLabel;

        public MainForm()
        {
            this.InitializeComponent();

            Bitmap bitmap = new Bitmap(this.pictureBox.Width, this.pictureBox.Height);
            this.pictureBox.Image = bitmap;
            this.main = new MotornoiseDataMakerMain(bitmap, (s, e) => this.pictureBox.Invalidate());
            // DrawChart has redrawn the whole bitmap, so the cursor lines are gone from it.
            this.main.Paint += (s, e) => { this.xorLineDrawer.Reset(); this.pictureBox.Invalidate(); };
            this.xorLineDrawer = new XorLineDrawer(bitmap);
            this.xorLineDrawer.Update += (s, e) => this.pictureBox.Invalidate();

            this.main.Diameter = (double)this.diameterUpDown.Value;
            this.main.LargeGearteeth = (int)this.largeGearteethUpDown.Value;
            this.main.Speed = (double)this.speedUpDown.Value;
            this.main.SpeedRate = (double)this.speedRateUpDown.Value;
            this.frequencyUpDown_ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// パラメータファイルを読み込み、設定とグラフに反映します。
        /// </summary>
        internal bool LoadFile(string path)
        {
            if (!this.main.CsvParamsLoad(path))
                return false;

            this.lastPath = path;
            this.indexUpDown.Maximum = this.main.MaxIndex;
            setValue(this.diameterUpDown, this.main.Diameter);
            setValue(this.largeGearteethUpDown, this.main.LargeGearteeth);
            setValue(this.speedUpDown, this.main.Speed);
            this.parameterChanged();
            return true;
        }

        private static void setValue(NumericUpDown upDown, double value)
        {
            upDown.Value = Math.Min(Math.Max((decimal)value, upDown.Minimum), upDown.Maximum);
        }

        private void parameterChanged()
        {
            this.main.CreateGraphData();
            this.main.DrawChart((int)this.indexUpDown.Value);
            this.frequencyUpDown_ValueChanged(this, EventArgs.Empty);
        }

        private void export(Func<string, bool> exportFunction, string fileName)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.FileName = fileName;
                dialog.Filter = "CSVファイル (*.csv)|*.csv|テキストファイル (*.txt)|*.txt|すべてのファイル (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK && !exportFunction(dialog.FileName))
                {
                    MessageBox.Show("出力するデータがありません。パラメータファイルを読み込んでください。", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private void openMenuItem_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "パラメータファイル (*.csv;*.txt)|*.csv;*.txt|すべてのファイル (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.LoadFile(dialog.FileName);
                }
            }
        }

        private void reloadMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lastPath != null)
            {
                this.LoadFile(this.lastPath);
            }
        }

        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            FilePathManager.FileListDragEnter(e);
        }

        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            this.LoadFile(FilePathManager.FileListDragDrop(e)[0]);
        }

        private void indexUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.main.DrawChart((int)this.indexUpDown.Value);
        }

        private void diameterUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.main.Diameter = (double)this.diameterUpDown.Value;
            this.parameterChanged();
        }

        private void largeGearteethUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.main.LargeGearteeth = (int)this.largeGearteethUpDown.Value;
            this.parameterChanged();
        }

        private void speedUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.main.Speed = (double)this.speedUpDown.Value;
            this.parameterChanged();
        }

        private void speedRateUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.main.SpeedRate = (double)this.speedRateUpDown.Value;
            this.parameterChanged();
        }

        private void frequencyUpDown_ValueChanged(object sender, EventArgs e)
        {
            this.main.Frequency = (double)this.frequencyUpDown.Value;
            this.frequencyLabel.Text = String.Format("{0:0.00} km/h  {1}", this.main.FreqToSpeed(this.main.Frequency), this.main.FreqToToneString(this.main.Frequency));
        }

        private void pictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            this.infoLabel.Text = this.main.GetInfoLabelString((int)this.indexUpDown.Value, e);
            this.xorLineDrawer.DrawVerticalLine(e.X);
            this.xorLineDrawer.DrawHorizontalLine(e.Y);
        }

        private void pictureBox_MouseLeave(object sender, EventArgs e)
        {
            this.xorLineDrawer.DeleteVerticalLine();
            this.xorLineDrawer.DeleteHorizontalLine();
        }

        private void InitializeComponent()
        {
            this.menuStrip = new MenuStrip();
            this.pictureBox = new PictureBox();
            this.indexLabel = new Label();
            this.indexUpDown = new NumericUpDown();
            this.parameterGroupBox = new GroupBox();
            this.diameterLabel = new Label();
            this.diameterUpDown = new NumericUpDown();
            this.largeGearteethLabel = new Label();
            this.largeGearteethUpDown = new NumericUpDown();
            this.speedLabel = new Label();
            this.speedUpDown = new NumericUpDown();
            this.speedRateLabel = new Label();
            this.speedRateUpDown = new NumericUpDown();
            this.frequencyGroupBox = new GroupBox();
            this.frequencyUpDown = new NumericUpDown();
            this.frequencyLabel = new Label();
            this.infoLabel = new Label();
            base.SuspendLayout();
            ToolStripMenuItem exportMenuItem = new ToolStripMenuItem("エクスポート(&E)");
            exportMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem("音程テーブル(&P)...", null, (s, e) => this.export(this.main.ExportFreqTable, "Pitch.csv")),
                new ToolStripMenuItem("音量テーブル(&V)...", null, (s, e) => this.export(this.main.ExportVolTable, "Volume.csv")),
                new ToolStripMenuItem("音設定(&S)...", null, (s, e) => this.export(this.main.ExportSettingText, "Sound.txt")) });
            ToolStripMenuItem fileMenuItem = new ToolStripMenuItem("ファイル(&F)");
            fileMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem("開く(&O)...", null, new EventHandler(this.openMenuItem_Click)),
                new ToolStripMenuItem("再読み込み(&R)", null, new EventHandler(this.reloadMenuItem_Click)),
                exportMenuItem,
                new ToolStripSeparator(),
                new ToolStripMenuItem("終了(&X)", null, (s, e) => this.Close()) });
            ToolStripMenuItem helpMenuItem = new ToolStripMenuItem("ヘルプ(&H)");
            helpMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem("ヘルプ(&H)", null, (s, e) => HelpComponent.ShowOfflineHelp(this, Path.Combine(Application.StartupPath, HelpUrl))),
                new ToolStripMenuItem("バージョン情報(&A)", null, (s, e) => { using (HelpComponent help = new HelpComponent()) help.ShowVersionInfo(this); }) });
            this.menuStrip.Items.AddRange(new ToolStripItem[] { fileMenuItem, helpMenuItem });
            this.menuStrip.Name = "menuStrip";
            this.pictureBox.Location = new Point(12, 36);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new Size(640, 400);
            this.pictureBox.MouseMove += new MouseEventHandler(this.pictureBox_MouseMove);
            this.pictureBox.MouseLeave += new EventHandler(this.pictureBox_MouseLeave);
            this.indexLabel.AutoSize = true;
            this.indexLabel.Location = new Point(664, 38);
            this.indexLabel.Name = "indexLabel";
            this.indexLabel.Text = "インデックス";
            this.indexUpDown.Location = new Point(760, 36);
            this.indexUpDown.Maximum = 0;
            this.indexUpDown.Name = "indexUpDown";
            this.indexUpDown.Size = new Size(80, 19);
            this.indexUpDown.ValueChanged += new EventHandler(this.indexUpDown_ValueChanged);
            this.diameterLabel.AutoSize = true;
            this.diameterLabel.Location = new Point(8, 20);
            this.diameterLabel.Name = "diameterLabel";
            this.diameterLabel.Text = "車輪径 (mm)";
            this.diameterUpDown.DecimalPlaces = 1;
            this.diameterUpDown.Location = new Point(96, 18);
            this.diameterUpDown.Maximum = 10000;
            this.diameterUpDown.Minimum = 1;
            this.diameterUpDown.Name = "diameterUpDown";
            this.diameterUpDown.Size = new Size(80, 19);
            this.diameterUpDown.Value = 820;
            this.diameterUpDown.ValueChanged += new EventHandler(this.diameterUpDown_ValueChanged);
            this.largeGearteethLabel.AutoSize = true;
            this.largeGearteethLabel.Location = new Point(8, 45);
            this.largeGearteethLabel.Name = "largeGearteethLabel";
            this.largeGearteethLabel.Text = "大歯車歯数";
            this.largeGearteethUpDown.Location = new Point(96, 43);
            this.largeGearteethUpDown.Maximum = 1000;
            this.largeGearteethUpDown.Minimum = 1;
            this.largeGearteethUpDown.Name = "largeGearteethUpDown";
            this.largeGearteethUpDown.Size = new Size(80, 19);
            this.largeGearteethUpDown.Value = 99;
            this.largeGearteethUpDown.ValueChanged += new EventHandler(this.largeGearteethUpDown_ValueChanged);
            this.speedLabel.AutoSize = true;
            this.speedLabel.Location = new Point(8, 70);
            this.speedLabel.Name = "speedLabel";
            this.speedLabel.Text = "基準速度 (km/h)";
            this.speedUpDown.DecimalPlaces = 1;
            this.speedUpDown.Location = new Point(96, 68);
            this.speedUpDown.Maximum = 1000;
            this.speedUpDown.Minimum = 1;
            this.speedUpDown.Name = "speedUpDown";
            this.speedUpDown.Size = new Size(80, 19);
            this.speedUpDown.Value = 90;
            this.speedUpDown.ValueChanged += new EventHandler(this.speedUpDown_ValueChanged);
            this.speedRateLabel.AutoSize = true;
            this.speedRateLabel.Location = new Point(8, 95);
            this.speedRateLabel.Name = "speedRateLabel";
            this.speedRateLabel.Text = "速度倍率";
            this.speedRateUpDown.DecimalPlaces = 2;
            this.speedRateUpDown.Increment = 0.01m;
            this.speedRateUpDown.Location = new Point(96, 93);
            this.speedRateUpDown.Maximum = 10;
            this.speedRateUpDown.Name = "speedRateUpDown";
            this.speedRateUpDown.Size = new Size(80, 19);
            this.speedRateUpDown.Value = 1;
            this.speedRateUpDown.ValueChanged += new EventHandler(this.speedRateUpDown_ValueChanged);
            this.parameterGroupBox.Controls.Add(this.diameterLabel);
            this.parameterGroupBox.Controls.Add(this.diameterUpDown);
            this.parameterGroupBox.Controls.Add(this.largeGearteethLabel);
            this.parameterGroupBox.Controls.Add(this.largeGearteethUpDown);
            this.parameterGroupBox.Controls.Add(this.speedLabel);
            this.parameterGroupBox.Controls.Add(this.speedUpDown);
            this.parameterGroupBox.Controls.Add(this.speedRateLabel);
            this.parameterGroupBox.Controls.Add(this.speedRateUpDown);
            this.parameterGroupBox.Location = new Point(664, 64);
            this.parameterGroupBox.Name = "parameterGroupBox";
            this.parameterGroupBox.Size = new Size(184, 122);
            this.parameterGroupBox.Text = "パラメータ設定";
            this.frequencyUpDown.DecimalPlaces = 1;
            this.frequencyUpDown.Location = new Point(8, 18);
            this.frequencyUpDown.Maximum = 20000;
            this.frequencyUpDown.Name = "frequencyUpDown";
            this.frequencyUpDown.Size = new Size(80, 19);
            this.frequencyUpDown.ValueChanged += new EventHandler(this.frequencyUpDown_ValueChanged);
            this.frequencyLabel.AutoSize = true;
            this.frequencyLabel.Location = new Point(8, 44);
            this.frequencyLabel.Name = "frequencyLabel";
            this.frequencyGroupBox.Controls.Add(this.frequencyUpDown);
            this.frequencyGroupBox.Controls.Add(this.frequencyLabel);
            this.frequencyGroupBox.Location = new Point(664, 194);
            this.frequencyGroupBox.Name = "frequencyGroupBox";
            this.frequencyGroupBox.Size = new Size(184, 66);
            this.frequencyGroupBox.Text = "周波数 (Hz)";
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new Point(664, 270);
            this.infoLabel.Name = "infoLabel";
            base.AllowDrop = true;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(860, 448);
            base.Controls.Add(this.pictureBox);
            base.Controls.Add(this.indexLabel);
            base.Controls.Add(this.indexUpDown);
            base.Controls.Add(this.parameterGroupBox);
            base.Controls.Add(this.frequencyGroupBox);
            base.Controls.Add(this.infoLabel);
            base.Controls.Add(this.menuStrip);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MainMenuStrip = this.menuStrip;
            base.MaximizeBox = false;
            base.Name = "MainForm";
            this.Text = "Motornoise Data Maker";
            base.DragEnter += new DragEventHandler(this.MainForm_DragEnter);
            base.DragDrop += new DragEventHandler(this.MainForm_DragDrop);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
