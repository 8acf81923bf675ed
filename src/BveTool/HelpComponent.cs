using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace BveTool
{
    public class HelpComponent : Form
    {
        private System.ComponentModel.IContainer components;
        private Label versionLabel;
        private Label copyrightLabel;
        private Label titleLabel;
        private TextBox textBox;
        private Button button;

        public HelpComponent()
        {
            this.InitializeComponent();
        }

        public static void ShowOfflineHelp(Control owner, string url)
        {
            // Example: an executable at C:\App\BveTool.exe gives C:\App\BveTool.chm.
            string chmName = Application.StartupPath + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".chm";
            if (File.Exists(chmName))
            {
                // With HelpNavigator.Topic and no topic given, the file opens at its default page.
                Help.ShowHelp(owner, chmName, HelpNavigator.Topic);
            }
            else
            {
                // Only a Yes answer opens the online page; No returns without showing any help.
                if (MessageBox.Show("ヘルプファイル（" + Path.GetFileName(chmName) + "）が見つかりません。オンラインヘルプを表示しますか？", "確認", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    HelpComponent.ShowOnlineHelp(url);
                }
            }
        }

        public static void ShowOnlineHelp(string url)
        {
            // The URL is passed to the shell, which opens it with the system's default handler.
            Process.Start(url);
        }

        public void ShowVersionInfo(Control owner)
        {
            // Shrinks the form to three stacked 23-pixel rows, 26 pixels apart at y 9, 35 and 61,
            // with the button below them at y 87.
            this.Size = new Size(320, 160);
            this.titleLabel.Size = new Size(280, 23);
            this.versionLabel.Size = new Size(280, 23);
            this.copyrightLabel.Size = new Size(280, 23);
            this.titleLabel.Location = new Point(12, 9);
            this.versionLabel.Location = new Point(12, 35);
            this.copyrightLabel.Location = new Point(12, 61);
            this.button.Location = new Point(217, 87);
            this.titleLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.versionLabel.TextAlign = ContentAlignment.MiddleCenter;
            this.copyrightLabel.TextAlign = ContentAlignment.MiddleCenter;
            // The designer sets versionLabel to AutoSize, and turning that off lets the 280-pixel
            // width and centred text take effect.
            this.versionLabel.AutoSize = false;
            this.textBox.Visible = false;
            AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            AssemblyCopyrightAttribute assemblyCopyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            this.titleLabel.Text = assemblyTitle.Title;
            this.versionLabel.Text = String.Format("Version {0}", Application.ProductVersion);
            this.copyrightLabel.Text = assemblyCopyright.Copyright;
            this.ShowDialog(owner);
        }

        public void ShowVersionInfoWithLicense(Control owner, string license)
        {
            AssemblyTitleAttribute assemblyTitle = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
            AssemblyCopyrightAttribute assemblyCopyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
            // Title and version share one line here, so versionLabel keeps its designer text and
            // sits above the license box as its heading.
            this.titleLabel.Text = String.Format("{0}, Version {1}", assemblyTitle.Title, Application.ProductVersion);
            this.copyrightLabel.Text = assemblyCopyright.Copyright;
            this.textBox.Text = license;
            this.ShowDialog(owner);
        }

        private void button_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout gives a 464x323 client area with a read-only, scrolling 440x195 text
        /// box. OK is the AcceptButton, so Enter also closes the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.versionLabel = new Label();
            this.copyrightLabel = new Label();
            this.titleLabel = new Label();
            this.textBox = new TextBox();
            this.button = new Button();
            base.SuspendLayout();
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new Point(12, 72);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new Size(74, 12);
            this.versionLabel.TabIndex = 9;
            this.versionLabel.Text = "ライセンス情報";
            this.copyrightLabel.Location = new Point(12, 43);
            this.copyrightLabel.Name = "copyrightLabel";
            this.copyrightLabel.Size = new Size(440, 12);
            this.copyrightLabel.TabIndex = 8;
            this.copyrightLabel.Text = "Copyright";
            this.copyrightLabel.TextAlign = ContentAlignment.TopCenter;
            this.titleLabel.Location = new Point(12, 14);
            this.titleLabel.Name = "titleLabel";
            this.titleLabel.Size = new Size(440, 12);
            this.titleLabel.TabIndex = 7;
            this.titleLabel.Text = "Title";
            this.titleLabel.TextAlign = ContentAlignment.TopCenter;
            this.textBox.Location = new Point(12, 87);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.ScrollBars = ScrollBars.Vertical;
            this.textBox.Size = new Size(440, 195);
            this.textBox.TabIndex = 6;
            this.button.Location = new Point(377, 288);
            this.button.Name = "button";
            this.button.Size = new Size(75, 23);
            this.button.TabIndex = 5;
            this.button.Text = "OK";
            this.button.UseVisualStyleBackColor = true;
            this.button.Click += new EventHandler(this.button_Click);
            base.AcceptButton = this.button;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(464, 323);
            base.Controls.Add(this.versionLabel);
            base.Controls.Add(this.copyrightLabel);
            base.Controls.Add(this.titleLabel);
            base.Controls.Add(this.textBox);
            base.Controls.Add(this.button);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.Name = "HelpComponent";
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "バージョン情報";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
