using System.Drawing;
using System.Windows.Forms;
using BveTool;
using Xunit;

namespace MotornoiseDataMaker.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void LoadFile_ShowsIndexRangeAndHighlightsChosenSound()
        {
            using (MainForm form = new MainForm())
            {
                Assert.True(form.LoadFile(TestFiles.Sample));

                NumericUpDown index = (NumericUpDown)form.Controls.Find("indexUpDown", true)[0];
                Bitmap bitmap = (Bitmap)((PictureBox)form.Controls.Find("pictureBox", true)[0]).Image;
                Assert.Equal(0, index.Minimum);
                Assert.Equal(3, index.Maximum);
                // Each sound's pitch is 1 at its own speed; the pitch axis runs 0 to 4, speed 0 to 160.
                double constant = 860.0 / 85 / 88.17183847291003;
                int y = (int)System.Math.Round(bitmap.Height - 1 - bitmap.Height / 4.0);
                int x0 = (int)System.Math.Round(200 * constant * bitmap.Width / 160);
                int x1 = (int)System.Math.Round(400 * constant * bitmap.Width / 160);
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bitmap.GetPixel(x0, y).ToArgb());
                Assert.Equal(Color.FromArgb(128, 64, 0).ToArgb(), bitmap.GetPixel(x1, y).ToArgb());

                index.Value = 1;

                Assert.Equal(Color.FromArgb(128, 0, 0).ToArgb(), bitmap.GetPixel(x0, y).ToArgb());
                Assert.Equal(Color.FromArgb(255, 128, 0).ToArgb(), bitmap.GetPixel(x1, y).ToArgb());
            }
        }
    }
}
